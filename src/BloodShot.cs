/*
 * Holds four GameObject references and a progress value; the constructor starts them null and
 * zero.
 */
using UnityEngine;

public class BloodShot {

    public GameObject prefab;
    public GameObject go;
    public GameObject blood;
    public GameObject vain;
    public float progress;

    public BloodShot() {
        this.prefab = null;
        this.go = null;
        this.blood = null;
        this.vain = null;
        this.progress = 0;
    }
}
