/*
 * Serializable data holder pairing a position with an integer behavior and a name.
 */
using UnityEngine;

[System.Serializable]
public class attendeePage
{
    public Point position;
    public int behavior;
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public string name = string.Empty;
}
