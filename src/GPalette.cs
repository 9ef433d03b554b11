/*
 * Builds a shared static list of the distinct colors in inputPalette, kept in order of first
 * appearance, when the component awakes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GPalette : MonoBehaviour {

	public Texture2D inputPalette;
	
	private Color[] colsRGB;
	
	public static List<Color> colors;

	public static GPalette instance {get; private set;}
	
	/// <summary>
	/// The palette is rebuilt even on a duplicate instance, which replaces the static colors list.
	/// </summary>
	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the Palette engine in the scene.");
		}



		colsRGB = inputPalette.GetPixels();
		
		colors = new List<Color>();
		
		foreach (Color coll in colsRGB) {
			if (!colors.Contains(coll)) {
				colors.Add(coll);
			}
		}
	}

	void Start () {

	}
	
	void Update () {

	}

	void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}

}
