// Stand-in for Unity's UI library (UnityEngine.UI assembly, namespace UnityEngine): ICanvasRaycastFilter, which lets a UI element refuse a raycast at a point.
namespace UnityEngine
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}
