/*
 * Snaps the object to the centre of its grid cell by flooring x and y, adding 0.5 and keeping z.
 * This happens once in Start and, when animated is set, every frame. For example, (3.8, -1.2, 5)
 * becomes (3.5, -1.5, 5).
 */
using UnityEngine;

public class LOC : MonoBehaviour {

	Vector3 v3pos;

	public bool animated = false;

	void Start () {
		v3pos = transform.position;
		transform.position = new Vector3 ((Mathf.Floor (v3pos.x)), (Mathf.Floor (v3pos.y)), v3pos.z) + new Vector3(0.5f,0.5f,0f);
		v3pos = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        if (animated)
        {
            v3pos = transform.position;
            transform.position = new Vector3((Mathf.Floor(v3pos.x)), (Mathf.Floor(v3pos.y)), v3pos.z) + new Vector3(0.5f, 0.5f, 0f);
        }
	}
}
