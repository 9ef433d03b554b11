/*
 * Holds the shared enums and plain data classes for actors, and keeps a scene-wide singleton
 * reference that is set in Awake and cleared in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BB : MonoBehaviour {

	/// <summary>
	/// These enums are byte-backed, so a byte read from a pixel channel can be cast straight to
	/// them, as GFile.LoadFromPNG does.
	/// </summary>
	public enum Race : byte {Human, Orc}
	public enum Skin : byte {Dark, Rich, Light, Pale}
	public enum Profession : byte {Force, ForceGuile, Guile, GuileMagic, Magic, MagicForce}
	public enum Plea : byte {InnocentInnocent, InnocentGuilty, GuiltyInnocent, GuiltyGuilty}

	public class stamp {
		public int stampID;
		public int colorID;
	}

	public class Actor {
		public string name = String.Empty;
		public List<stamp> outfit = new List<stamp>();
		public Race race;
		public int body;
		public Skin skin;
		public Profession profession;
		public int crime;
	}

	public static BB instance {get; private set;}

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the BB engine in the scene.");
		}
	}

	 void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}
}
