/*
 * Bundles a Point with an integer delta and a float range value.
 */
using UnityEngine;

public struct PathPoint {
	public Point point;
	public int delta;
	public float range;
	
	public PathPoint(Point p, int d, float r) {
		point = p;
		delta = d;
		range = r;
	}
}
