using UnityEngine;

public class ParticleScript : MonoBehaviour
{

	ParticleSystem ps;

	// Use this for initialization
	void Start () {
		ps = GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {
        // Once the system has finished, it is removed from MapExplore.activeEffects before being
        // destroyed, so the list never holds a destroyed object.
        if (ps && !ps.IsAlive())
        {
            if (MapExplore.activeEffects != null)
            {
                MapExplore.activeEffects.Remove(this.gameObject);
            }
            Destroy(this.gameObject);
        }
	}
}
