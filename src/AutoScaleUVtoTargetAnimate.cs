/*
 * Draws an animated six-point line from StartPoint toward Target with a LineRenderer, wobbling its
 * middle points with sine waves scaled by the distance, and keeps fxEndPoint on the last point.
 * Each frame the material's main texture is scaled by Target's local distance and shifted by
 * offset. OnDisable moves every point far out of view.
 */
using UnityEngine;

class AutoScaleUVtoTargetAnimate : MonoBehaviour
{	
	public GameObject Target;
	public GameObject StartPoint;
	public GameObject fxEndPoint;
	Vector2 OffsetVector = new Vector2(0,0);
	Vector3 UnseenPos = new Vector3 (-10000,-10000,-10000);
	public float offset;
	
	void Start()
	{
	}
	
	void Update () {

		Vector2 newTextureScale = new Vector2 (0, 0);
		// The horizontal tiling equals the length of Target's local position, so a target 5 units
		// from its parent repeats the texture 5 times.
		newTextureScale = new Vector2((Target.transform.localPosition.magnitude) / 1f, 1f);
		OffsetVector = new Vector2(offset, 0);
		Vector3 distance = new Vector3(Target.transform.position.x - StartPoint.transform.position.x, Target.transform.position.y - StartPoint.transform.position.y, Target.transform.position.z - StartPoint.transform.position.z);
		float distanceFloat = distance.magnitude;
		this.renderer.material.SetTextureScale("_MainTex",newTextureScale); 
		this.renderer.material.SetTextureOffset("_MainTex",OffsetVector);

		LineRenderer lineRenderer = GetComponent<LineRenderer>();
		Vector3 StartPos = new Vector3(StartPoint.transform.position.x, StartPoint.transform.position.y, StartPoint.transform.position.z); 
		// EndPos sits four fifths of the way from StartPoint to Target.
		Vector3 EndPos = new Vector3(StartPoint.transform.position.x + 4*(Target.transform.position.x - StartPoint.transform.position.x)/5, 
		                             StartPoint.transform.position.y + 4*(Target.transform.position.y - StartPoint.transform.position.y)/5, 
		                             StartPoint.transform.position.z + 4*(Target.transform.position.z - StartPoint.transform.position.z)/5);
		// Each axis swings by up to 3% of the distance at its own frequency; at a distance of 10,
		// the midpoint moves within plus or minus 0.3.
		Vector3 Mid2Pos = new Vector3(Mathf.Sin(Time.time*10)*distanceFloat*0.03f + (StartPoint.transform.position.x + (Target.transform.position.x - StartPoint.transform.position.x)/2), 
		                              Mathf.Sin(Time.time*5)*distanceFloat*0.03f + (StartPoint.transform.position.y + (Target.transform.position.y - StartPoint.transform.position.y)/2), 
		                              Mathf.Sin(Time.time*4)*distanceFloat*0.03f + (StartPoint.transform.position.z + (Target.transform.position.z - StartPoint.transform.position.z)/2));
		// Mid1Pos jitters around Target itself, so the line's last point ends near Target while
		// EndPos stops short of it.
		Vector3 Mid1Pos = new Vector3(-Mathf.Sin(Time.time*5)*distanceFloat*0.03f + Target.transform.position.x, 
		                              -Mathf.Sin(Time.time*10)*distanceFloat*0.03f + Target.transform.position.y, 
		                              -Mathf.Sin(Time.time*10)*distanceFloat*0.03f + Target.transform.position.z); 
		Vector3 Mid1 = StartPos + (Mid2Pos - StartPos)/2; 
		Vector3 Mid2 = Mid2Pos + (EndPos - Mid2Pos)/2; 
			
		
		// Indices 0 to 5 are written, so the LineRenderer must hold at least six positions.
		lineRenderer.SetPosition(0, StartPos);
		lineRenderer.SetPosition(1, Mid1);
		lineRenderer.SetPosition(2, Mid2Pos);
		lineRenderer.SetPosition(3, Mid2);
		lineRenderer.SetPosition(4, EndPos);
		lineRenderer.SetPosition(5, Mid1Pos);

		fxEndPoint.transform.position = Mid1Pos;
	}
	
	void OnDisable () 
	{		
		LineRenderer lineRenderer1 = GetComponent<LineRenderer>();
		
		// The points are parked at UnseenPos so that a disabled line leaves nothing visible.
		lineRenderer1.SetPosition(0, UnseenPos);
		lineRenderer1.SetPosition(1, UnseenPos);
		lineRenderer1.SetPosition(2, UnseenPos);
		lineRenderer1.SetPosition(3, UnseenPos);
		lineRenderer1.SetPosition(4, UnseenPos);
		lineRenderer1.SetPosition(5, UnseenPos);
	}
}
