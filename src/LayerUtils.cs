/*
 * Names the project's Unity layers as string constants and builds the layer mask for walkable
 * ground.
 */
using UnityEngine;

static class LayerUtils
{
	public const string GROUND = "Ground";
	public const string HERO = "Hero";
	public const string BULLET = "Bullet";
	public const string CONTENDER = "Contender";
	public const string BIRD = "Bird";
	public const string WALL = "Wall";
	public const string UI = "UI";
	public const string TRANSPARENT_FX = "TransparentFX";
	public const string PLATFORM = "Platform";
	
	public static int GroundMask()
	{
		// Sets one bit per layer index; if Ground were layer 8 and Platform layer 9, the mask
		// would be 0x300.
		return 1 << LayerMask.NameToLayer(GROUND) | 1 << LayerMask.NameToLayer(PLATFORM);
	}
}
