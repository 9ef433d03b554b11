/*
 * Registers the first EventScripts component to wake as the static instance. Later ones only log
 * and stay unregistered, and the reference is cleared only when that same component is destroyed.
 */
using UnityEngine;

public class EventScripts : MonoBehaviour
{

    public static EventScripts instance { get; private set; }

    private void Awake()
    {
        // If there is no instance already, we're fine to proceed.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("There are multiple instances of the Scripts engine in the scene.");
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
