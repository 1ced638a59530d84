using UnityEngine;

/// <summary>
/// Per-object settings read by navigation code.
/// </summary>
public class NavigationBehaviour : MonoBehaviour
{
    // External lays
    public bool Exclude;

    // Navigate by inner content
    public bool ComputeBounds;
}
