/*
 * Turns the object every frame so it stays parallel to the active camera's view.
 */
using UnityEngine;

class CameraFacingBillboard : MonoBehaviour
{
    private Transform cachedTransform;
    
	void Start () 
	{
		cachedTransform = transform;
	}
	
	void Update()
	{
        var cam = Utils3D.FindCamera();
        if (cam != null)
        {
	        // Forward points against the camera's view direction, and up matches the camera's up.
	        cachedTransform.LookAt(cachedTransform.position + cam.transform.rotation*Vector3.back,
						 cam.transform.rotation*Vector3.up);
        }
	}
}
