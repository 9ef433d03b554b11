using UnityEngine;

public class ParticleMove : MonoBehaviour {

    Vector3 location;
    float timer;
    // Use this for initialization
    void Start () {
        location = new Vector3(0f, 400f, 0f);
    }
	
	// Update is called once per frame
	void Update () {
        // timer runs from -1 to 1, so x sweeps from 1280 down to 0 and back to 1280. Meanwhile y
        // bobs ±20 around 400 and z stays at 30.
        transform.position = location + new Vector3(1280 * Mathf.Abs(timer), 20f * Mathf.Sin(timer * 40f), 30);
        timer += (Time.deltaTime / 4);
        // timer gains 0.25 per second, so a full pass from -1 to 1 takes 8 seconds.
        if (timer > 1) timer -= 2;
	}
}
