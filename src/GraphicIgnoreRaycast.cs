using UnityEngine;

/// <summary>
///  При добавлении на графический объект имитрует отсутствие Graphic Raycastener.
///  http://forum.unity3d.com/threads/tip-ignore-raycasting-on-specific-ui-images-add-this-component.333019/
/// </summary>
public class GraphicIgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
    /// <summary>
    /// Raycast всегда неудачен -> элементы ниже будут получать Raycast.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
