/*
 * Static, shared state for the item held by the cursor: the item itself, its sprite and the slot
 * object it was taken from.
 */
using UnityEngine;

public class ItemFloatingScript : MonoBehaviour {

	public static item thisItem = new item();
	public static tk2dSprite thisSprite;
	public static GameObject cameFrom;
	
	void Start () {
		thisSprite = GetComponent<tk2dSprite>();
	}

	void Update () {
	}
}
