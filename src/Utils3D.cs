using Assets.Scripts.CommonServerData.Entries;
using UnityEngine;

/// <summary>
/// Scene helpers: finding the well-known scene objects and named children, ground height, roof
/// and flight-path checks, layers, and the names of the surface sound objects.
/// </summary>
internal static class Utils3D
{
    /// <summary>Name of the scene object that parents the entities of a level.</summary>
    public const string ROOT_NAME = "Root";
    /// <summary>Name of the camera that draws the canvas; the main camera does when it is absent.</summary>
    public const string UI_CAMERA_NAME = "UICamera";
    public const string LIGHT_NAME = "Directional Light";
    public const string MAIN_CAMERA_TAG = "MainCamera";

    /// <summary>
    /// Height above a point from which GetHeight looks down when no lift is given.
    /// </summary>
    private const float GROUND_SEARCH_HEIGHT = 1000f;

    /// <summary>
    /// Speed of the flame bird, whose arc CheckParabolicPath tests (FlameBirdBehaviour).
    /// </summary>
    private const float BIRD_FLIGHT_SPEED = 40f;

    /// <summary>
    /// Child names of the sound objects on the surface effects, one per surface. A surface names
    /// its sound by its tag; the index into this table is what peers send, so it is fixed.
    /// </summary>
    private static readonly string[] soundObjNames = { "ground", "metal", "wood", "stone", "water" };

    public static GameObject FindCamera()
    {
        GameObject[] cameras = GameObject.FindGameObjectsWithTag(MAIN_CAMERA_TAG);
        return cameras != null && cameras.Length > 0 ? cameras[0] : null;
    }

    public static GameObject FindUiCamera()
    {
        GameObject camera = GameObject.Find(UI_CAMERA_NAME);
        return camera != null ? camera : FindCamera();
    }

    public static GameObject FindRoot()
    {
        return GameObject.Find(ROOT_NAME);
    }

    public static GameObject FindLight()
    {
        return GameObject.Find(LIGHT_NAME);
    }

    /// <summary>
    /// The transform itself or its first descendant (depth first) with that name, or null.
    /// </summary>
    public static Transform FindTransformByName(Transform parent, string name)
    {
        if (parent == null || name == null)
        {
            return null;
        }
        if (parent.name == name)
        {
            return parent;
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform found = FindTransformByName(parent.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        if (obj == null)
        {
            return;
        }
        obj.layer = layer;
        Transform t = obj.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayerRecursively(t.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Height of the ground under the point, found by a ray cast down from far above it.
    /// </summary>
    public static float GetHeight(Vector3 position)
    {
        return GetHeight(position, GROUND_SEARCH_HEIGHT);
    }

    /// <summary>
    /// Height of the first ground surface below position + lift; the point's own height when there
    /// is none.
    /// </summary>
    public static float GetHeight(Vector3 position, float lift)
    {
        Vector3 start = new Vector3(position.x, position.y + lift, position.z);
        RaycastHit hit;
        if (Physics.Raycast(new Ray(start, Vector3.down), out hit, Mathf.Infinity, LayerUtils.GroundMask()))
        {
            return hit.point.y;
        }
        return position.y;
    }

    public static bool IsUnderRoof(Transform target, float distance)
    {
        return target != null && IsUnderRoof(target.position, distance);
    }

    /// <summary>
    /// True when ground, a platform or a wall lies straight above the point within distance.
    /// </summary>
    public static bool IsUnderRoof(Vector3 position, float distance)
    {
        RaycastHit hit;
        return Physics.Raycast(new Ray(position, Vector3.up), out hit, distance, ObstacleMask());
    }

    public static bool CheckParabolicPath(Transform from, Transform to)
    {
        return from != null && to != null && CheckParabolicPath(from.position, to.position);
    }

    /// <summary>
    /// True when the bird's arc from start to end (up to its apex, then down to the end, as
    /// ParabolicTrajectory flies it) hits no ground, platform or wall.
    /// </summary>
    public static bool CheckParabolicPath(Vector3 start, Vector3 end)
    {
        ParabolicTrajectory trajectory = new ParabolicTrajectory(start, end, null, BIRD_FLIGHT_SPEED);
        int mask = ObstacleMask();
        RaycastHit hit;
        if (Physics.Linecast(start, trajectory.Up, out hit, mask))
        {
            return false;
        }
        return !Physics.Linecast(trajectory.Up, end, out hit, mask);
    }

    /// <summary>
    /// Material for the debug lines drawn with GL; null when the shader is not available.
    /// </summary>
    public static Material CreateMaterial()
    {
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        return shader != null ? new Material(shader) : null;
    }

    /// <summary>
    /// Bundle and animation controller name of a person class; null for the other types.
    /// </summary>
    public static string GetPersonNameByType(PersonType type)
    {
        switch (type)
        {
            case PersonType.Machinegunner:
                return "machinegunner";
            case PersonType.Rocketeer:
                return "rocketeer";
            case PersonType.Flamethrower:
                return "flamethrower";
            case PersonType.Plasmagun:
                return "plasmagunner";
            case PersonType.Shotgun:
                return "shotgunner";
            case PersonType.Sniper:
                return "sniper";
            default:
                return null;
        }
    }

    /// <summary>
    /// Sound object name of the surface: the tag of the surface or of its nearest parent whose tag
    /// is a surface name; null when none is.
    /// </summary>
    public static string GetSoundObjName(Transform surface)
    {
        for (Transform t = surface; t != null; t = t.parent)
        {
            if (SoundObjNameToIndex(t.tag) >= 0)
            {
                return t.tag;
            }
        }
        return null;
    }

    public static int SoundObjNameToIndex(string name)
    {
        return System.Array.IndexOf(soundObjNames, name);
    }

    public static string IndexToSoundObjName(int index)
    {
        return index >= 0 && index < soundObjNames.Length ? soundObjNames[index] : null;
    }

    private static int ObstacleMask()
    {
        return LayerUtils.GroundMask() | (1 << LayerMask.NameToLayer(LayerUtils.WALL));
    }
}
