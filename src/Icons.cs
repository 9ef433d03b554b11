/*
 * A scene singleton that spawns copies of the icon prefab and sets each copy's sprite from a
 * chosen tk2d sprite collection.
 */
using UnityEngine;

public class Icons : MonoBehaviour {
	
	public static Icons instance {get; private set;}
	
	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the Icons engine in the scene.");
		}
	}
	
	void OnDestroy () {
		if (instance == this) {
			instance = null;
		}
	}
	
	public GameObject icon;
	
	public tk2dSpriteCollectionData[] spriteCollections;
	
	/// <summary>
	/// Multiplies the prefab's existing localScale by size. A null col falls back to white, and
	/// collection must be a valid index into spriteCollections.
	/// </summary>
	public tk2dSprite MakeIcon (Vector3 coord, int collection, int index, Color? col = null, float size = 1) {
		GameObject ico = (GameObject)Instantiate(icon, coord, Quaternion.identity);
		ico.transform.localScale = ico.transform.localScale * size;
		tk2dSprite icos = ico.GetComponent<tk2dSprite>();
		icos.SetSprite(spriteCollections[collection], index);
		icos.color = col ?? Color.white;
		return icos;
	}
}
