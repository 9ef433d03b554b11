/*
 * Sets a 1280x720 windowed resolution, then loads the TitlePage scene.
 */
using UnityEngine;

public class Initialize : MonoBehaviour {
	private void Start(){
		Screen.SetResolution(1280,720,false);
		Application.LoadLevel("TitlePage");
	}
}
