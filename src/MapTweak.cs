/*
 * Static scale multipliers for map nodes of levels one to four, plus a default.
 */
using UnityEngine;

public class MapTweak
{
    public static float Level1NodeScale = 1.5f;
    public static float Level2NodeScale = 1.3f;
    public static float Level3NodeScale = 1.3f;
    public static float Level4NodeScale = 1.0f;
    //ノードの大きさ基本 0.7
    public static float DefaultScale = 0.7f;

}
