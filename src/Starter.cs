/*
 * Keeps its GameObject across scene loads, waits one frame, records the screen size into the
 * static fields, then loads the MainMenu scene.
 */
using UnityEngine;
using System.Collections;

public class Starter : MonoBehaviour {
	public static int nativeScreenWidth;
	public static int nativeScreenHeight;

	// Use this for initialization
	IEnumerator Start () {
		Object.DontDestroyOnLoad (this.gameObject);
		yield return null;
		nativeScreenWidth = Screen.width;
		nativeScreenHeight = Screen.height;
		Application.LoadLevel ("MainMenu");
	}
}
