/*
 * Integer tile positions with Euclidean distances rounded up, to one tile or to a two-by-two
 * castle block.
 */
using UnityEngine;

public class Pos
{
	public int x, y;
	public Pos(int x, int y) {
		this.x = x;
		this.y = y;
	}
	public int range(Pos other) {
		var dx = other.x-x;
		var dy = other.y-y;
		return Mathf.CeilToInt(Mathf.Sqrt(dx*dx+dy*dy));
	}
	/// <summary>
	/// Measures to the nearest castle tile; castle (3,3) and unit (6,3) give dx 2, dy 0, range 2.
	/// </summary>
	public int rangeToCastle(Pos u) {
		var dx = 0;
		var dy = 0;
		if (u.x <= x) {
			dx = u.x-x;
		}
		if (u.y <= y) {
			dy = u.y-y;
		}
		if (u.x >= x+1) {
			dx = u.x-(x+1);
		}
		if (u.y >= y+1) {
			dy = u.y-(y+1);
		}
		return Mathf.CeilToInt(Mathf.Sqrt(dx*dx+dy*dy));
	}
}
