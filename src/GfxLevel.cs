/*
 * Holds global integer levels for map effects, map shadows, line text and line and node shadows as
 * mutable static fields, needing no instance.
 */
using UnityEngine;

public class GfxLevel
{

	public static int MapParticleEffects						= 2;
	public static int MapShadow                                                             = 3;

	public static int LineMPText                                                            = 3;
	public static int LineShadow                                                            = 3;
	public static int NodeShadow                                                            = 3;

}
