/*
 * Instantiates particle effect prefabs from EffectList by index, either at a map Point converted
 * through MapExplore.GetCoordsFromPoint or at a world position. It can optionally tint the
 * prefab's root ParticleSystem. Each spawn is named "Effect", may have its depth clamped by
 * AdjustDepth, and is registered in MapExplore.activeEffects, except that the plain Vector3
 * overload skips registration when that list is null. Effects itself is a scene singleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class Effects : MonoBehaviour {

	public static Effects instance {get; private set;}

	public List<GameObject> EffectList;

	public GameObject effects;

	/// <summary>
	/// Subtracted from every spawn position, lowering z by a further 0.0001 on top of the fixed -1
	/// offset.
	/// </summary>
	static Vector3 ZOffset = new Vector3(0, 0, 0.0001f);
	static Vector3 Push = new Vector3(0, 0, 0);

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the Effects engine in the scene.");
		}
	}

	void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}

	public GameObject spawnEffect(int index, Point Pcoords, bool push = false, bool adjust = true) {
		Vector3 coords = MapExplore.GetCoordsFromPoint(Pcoords, 10f);
		if (push) {
			coords += Push;
		}

		// The spawn sits 12 units above the target and 1 unit lower in z, minus ZOffset.
		GameObject spawn = (GameObject)Instantiate(
			EffectList[index], 
			coords + new Vector3(0,12,-1) - ZOffset,
			Quaternion.identity
			);
			
			spawn.name = "Effect";

			if (adjust) {
				AdjustDepth(spawn);
			}
		MapExplore.activeEffects.Add(spawn);
		return spawn;
	}
	public GameObject spawnEffect(int index, Vector3 coords, bool push = false, bool adjust = true) {
		if (push) {
			coords += Push;
		}
		GameObject spawn = (GameObject)Instantiate(
			EffectList[index], 
			coords + new Vector3(0,12,-1) - ZOffset,
			Quaternion.identity
		);
		
		spawn.name = "Effect";
		if (adjust) {
			AdjustDepth(spawn);
		}
		
		// Only this overload tolerates a null activeEffects list; the others call Add directly.
		if (MapExplore.activeEffects != null) {
			MapExplore.activeEffects.Add(spawn);
		}
		return spawn;
	}


	public GameObject spawnEffect(int index, Point Pcoords, Color col, bool push = false, bool adjust = true) {

		Vector3 coords = MapExplore.GetCoordsFromPoint(Pcoords, 10f);
		if (push) {
			coords += Push;
		}
		GameObject spawn = (GameObject)Instantiate(
			EffectList[index], 
			coords + new Vector3(0,12,-1) - ZOffset,
			Quaternion.identity
		);
		
		spawn.name = "Effect";

		if (adjust) {
			AdjustDepth(spawn);
		}

		ParticleSystem ps = spawn.GetComponent<ParticleSystem>();
		ps.startColor = col;

		MapExplore.activeEffects.Add(spawn);
		return spawn;
	}
	public GameObject spawnEffect(int index, Vector3 coords, Color col, bool push = false, bool adjust = true) {

		if (push) {
			coords += Push;
		}
		GameObject spawn = (GameObject)Instantiate(
			EffectList[index], 
			coords + new Vector3(0,12,-1) - ZOffset,
			Quaternion.identity
			);
		
		spawn.name = "Effect";

		if (adjust) {
			AdjustDepth(spawn);
		}

		ParticleSystem ps = spawn.GetComponent<ParticleSystem>();
		// Swallows any exception from the assignment, such as when the prefab root has no
		// ParticleSystem and ps is null.
		try {
			ps.startColor = col;
		} catch {

		}

		
		MapExplore.activeEffects.Add(spawn);
		return spawn;
	}

	/// <summary>
	/// Clamps z to 500 when a child particle system uses an additive particle shader and the object
	/// sits beyond 500. The loop stops after the first clamp.
	/// </summary>
	void AdjustDepth(GameObject go) {

		int distAdjustAmount = 500;
		
		ParticleSystem[] arr = go.GetComponentsInChildren<ParticleSystem>();
		
		foreach (ParticleSystem child in arr) {
			if (child.renderer.material.shader == Shader.Find("Particles/Additive") || child.renderer.material.shader == Shader.Find("Particles/Additive (Soft)")) {
				if (go.transform.position.z > distAdjustAmount) {
					go.transform.position = new Vector3(go.transform.position.x, go.transform.position.y, distAdjustAmount);
					break;
				}
			}
			
		}

	}

}
