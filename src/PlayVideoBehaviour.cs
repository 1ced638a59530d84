/*
 * Plays the full-screen logo movie with hidden controls, waits half a second, then loads scene 1.
 */
using UnityEngine;
using System.Collections;

public class PlayVideoBehaviour: MonoBehaviour {
	IEnumerator Start() {
		Handheld.PlayFullScreenMovie ("Logo_v1_video.mp4",Color.black,FullScreenMovieControlMode.Hidden);
		yield return new WaitForSeconds (0.5f);
        Application.LoadLevel(1);
	}
}
