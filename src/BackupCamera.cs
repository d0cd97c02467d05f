/*
 * Save copies the main camera's position, rotation and orthographic size into these public fields,
 * and Restore writes the same three values back onto the main camera.
 */
using UnityEngine;

public class BackupCamera
{
    public Vector3 position;
    public Quaternion rotation;
    public float ortho;

    public void Save()
    {
        position = Camera.main.transform.position;
        rotation = Camera.main.transform.rotation;
        ortho = Camera.main.orthographicSize;
    }

    public void Restore()
    {
        Camera.main.transform.position = position;
        Camera.main.transform.rotation = rotation;
        Camera.main.orthographicSize = ortho;
    }
}
