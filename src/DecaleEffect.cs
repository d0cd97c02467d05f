/*
 * Holds the settings of one decal effect: its GameObject, position, opacity, vibration, timing,
 * rotation and scale values with their speeds, and three flags for size match and draw order.
 * System.Serializable lets Unity store and show it in the inspector. The constructor starts every
 * number at zero, every flag false and go null.
 */
using UnityEngine;

[System.Serializable]
public class DecaleEffect {
    public GameObject go;
    public Vector2 pos;
    public float opacity;
    public float opacityspd;
    public float vibratespd;
    public float vibrateamp;
    public float delay;
    public float hold;
    public float duration;
    public float rotation;
    public float rotatespd;
    public float scale;
    public float scalespd;
    public bool sizeMatch;
    public bool frontOrder;
    public bool behindOrder;

    public DecaleEffect() {
        this.go = null;
        this.pos = new Vector2();
        this.opacity = 0;
        this.opacityspd = 0;
        this.vibratespd = 0;
        this.vibrateamp = 0;
        this.delay = 0;
        this.hold = 0;
        this.duration = 0;
        this.rotation = 0;
        this.rotatespd = 0;
        this.scale = 0;
        this.scalespd = 0;
        this.sizeMatch = false;
        this.frontOrder = false;
        this.behindOrder = false;
    }
}
