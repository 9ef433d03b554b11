/*
 * Keeps a scene singleton that hosts coroutines; here that is a camera shake that writes a
 * decaying random jitter into MapExplore.cameraPositionOffset and zeroes it at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CoroutineHolder : MonoBehaviour {

	public GameObject CRH;

	public static CoroutineHolder instance {get; private set;}

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the Coroutine Holder engine in the scene.");
		}
	}
	
	void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}

	public IEnumerator CameraShake(int amount, float duration) {
		float count = 0;
		while (count < duration) {
			// The range shrinks linearly. With amount 10 and duration 2, count 1 gives
			// 10*(1-0.5)=5, so each axis gets an int in [-5,5).
			int range = (int) (amount * (1 - (count / duration)));
			MapExplore.cameraPositionOffset = new Vector3(UnityEngine.Random.Range(range * -1, range), UnityEngine.Random.Range(range * -1, range), 0);
			yield return new WaitForSeconds(0);
			count += Time.deltaTime;
		}
		MapExplore.cameraPositionOffset = Vector3.zero;
	}

}
