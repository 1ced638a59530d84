/*
 * Destroys its own GameObject once more than one second has passed since Start.
 */
using UnityEngine;

internal class DebugTimer : MonoBehaviour
{
	private float startTime;

	private void Start()
	{
		startTime = Time.time;
	}

	private void Update()
	{
		if (Time.time - startTime > 1f)
		{
			Object.Destroy(base.gameObject);
		}
	}
}
