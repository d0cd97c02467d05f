/*
 * Unity component that only stores references to the parts of an initiative icon; it has no
 * behaviour.
 */
using UnityEngine;

public class InitiativeIconElementHolder : MonoBehaviour
{
    public GameObject shadow;
    public GameObject mask;
    public GameObject back;
    public GameObject icon;
    public GameObject woundedMarker;
    public GameObject border;
    public GameObject stunnedMarker;
    public GameObject deathCross;
}
