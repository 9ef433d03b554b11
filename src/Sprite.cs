/*
 * Registers the first scene copy as a shared instance and builds tk2d sprites from two prefab
 * templates, one static and one animated.
 */
using UnityEngine;

public class Sprite : MonoBehaviour {
	public GameObject sprite;
	public tk2dSpriteCollectionData[] spriteCollections;
	public GameObject animatedSprite;
	public tk2dSpriteAnimation spriteAnimation;
	private tk2dSpriteAnimator anim;
	
	/// <summary>
	/// Subtracted from each spawn position, so new sprites sit at slightly lower z than the given
	/// coordinate; animated ones sit twice as far.
	/// </summary>
	private static Vector3 ZOffset = new Vector3 (0, 0, 0.0001f);
	
	public static Sprite instance { get; private set; }		// Used to call the class outside scripts

	void Awake() {
		// A later copy only logs a message; the shared reference keeps pointing to the first.
		if (instance == null){
			instance = this;
		} else {
			Debug.Log("There are multiple instances of the Sprite engine in the scene."); 
		}
	}
		
	void Start () {
	}
	
	/// <summary>
	/// Clears the shared reference only if this object is the registered instance.
	/// </summary>
	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}
	
	public tk2dSprite MakeSprite (string name, Vector3 coord, int collection, int index, Color? col = null, float size = 1.0f) {
		
		GameObject newSprite = (GameObject) Instantiate(sprite, (coord - ZOffset), Quaternion.identity);
		newSprite.name = name;
		// Multiplies the prefab's scale; for example, size 2 on scale (1,1,1) gives (2,2,2).
		if (size != 1.0f) {
			newSprite.transform.localScale = newSprite.transform.localScale * size;
		}
		
		tk2dSprite sp = newSprite.GetComponent<tk2dSprite>();
		// The object is already instantiated here, so an out-of-range collection index throws
		// after it exists.
		sp.SetSprite(spriteCollections[collection], index);
		sp.color = col ?? Color.white;
		
		return sp;
	}
	
	public tk2dSprite MakeAnimatedSprite (string name, Vector3 coord, string clipName, float size = 1.0f) {
		
		GameObject newSprite = (GameObject) Instantiate(animatedSprite, (coord - ZOffset*2), Quaternion.identity);
		newSprite.name = name;
		if (size != 1.0f) {
			newSprite.transform.localScale = newSprite.transform.localScale * size;
		}
		
		// Overwritten on each call, so it holds only the latest animated sprite's animator.
		anim = newSprite.GetComponent<tk2dSpriteAnimator>();
		anim.Play(clipName);
		
		tk2dSprite sp = newSprite.GetComponent<tk2dSprite>();
		
		return sp;
	}
}
