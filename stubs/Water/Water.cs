// Stand-in for Unity Standard Assets' Water component: holds its layers and mode; nothing is rendered.
using UnityEngine;

public class Water : MonoBehaviour
{
	public enum WaterMode
	{
		Simple
	}

	public WaterMode m_WaterMode;
	public LayerMask m_ReflectLayers;
	public LayerMask m_RefractLayers;
}
