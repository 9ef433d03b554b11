/*
 * Holds four-entry vertex, UV and color arrays plus a position, which the constructor allocates
 * and sets to (0, 0).
 */
using UnityEngine;

public class pseudoSprite {
	public int[] vertices;    // array to store the coördinates
	public Vector2[] uvs;
	public Color32[] cols;
	public Point coords;
	
	public pseudoSprite() {
		vertices = new int[4];
		uvs = new Vector2[4];
		cols = new Color32[4];
		
		coords = new Point(0, 0);
	}
}
