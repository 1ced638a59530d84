using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
class AnimatedTextureUV : MonoBehaviour
{
    public int uvAnimationTileX = 24;
    public int uvAnimationTileY = 1;
    public float framesPerSecond = 10.0f;
   
	private void Update()
	{
	    // Frame counter grows with elapsed game time. Example: 3.45 s at 10 fps gives frame 34.
	    int index = (int)(Time.time*framesPerSecond);
		// clamp it to uvAnimationTileX * uvAnimationTileY values
		index %= (uvAnimationTileX * uvAnimationTileY);
		//size of our uv, based on uvAnimationTileX and uvAnimationTileY
		Vector2 size = new Vector2(1.0f/uvAnimationTileX,1.0f/uvAnimationTileY);
        //position of current offset
        int u = index%uvAnimationTileX;
        int v = index/uvAnimationTileX;
        // Rows count from the top of the texture, since UV origin is at the bottom. Example: 24x1
        // tiles, frame 34 gives index 10, offset (10/24, 0).
        Vector2 offset = new Vector2(u*size.x,(1.0f - size.y) - v* size.y);

        if (renderer != null && renderer.material != null)
        {
            renderer.material.SetTextureOffset("_MainTex", offset);
            renderer.material.SetTextureScale("_MainTex", size);
        }
	}
}
