/*
 * Holds the fight button and its inactive and active objects.
 */
using UnityEngine;
using UnityEngine.UI;
                        
public class UIDeployBeginFight
{
    public Button buttonFight;
    public GameObject inactive;
    public GameObject active;
}
