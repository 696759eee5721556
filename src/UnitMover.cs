/*
 * Animates unit sprites along their travel paths. Create rebuilds the route from a destination
 * tile back through its prev links. The static Update advances every active mover each frame and
 * drops the finished ones. Animating reports whether any movement is still playing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UnitMover {
	
	private static List<UnitMover> movers;
	
	List<Vector3> positions;
	GameObject spriteObject;
	Unit unit;
	float d = 0, s = 1f;
	Vector3 current;
	
	private UnitMover(Unit u, Tile d) {
		this.spriteObject = u.spriteObject;
		this.unit = u;
		positions = new List<Vector3>();
		
		positions.Add(new Vector3(d.position.x * 16, d.position.y * 16, 2f));
		
		// Walks back at most 50 steps, inserting at the front so the list runs from start to
		// destination. Each tile becomes a world position at 16 units per tile.
		for(int i = 0; d.prev != null && i < 50; i++) {
			d = d.prev;
			positions.Insert(0, new Vector3(d.position.x * 16, d.position.y * 16, 2f));
		}
		
		s = u.data.speed;
		current = positions[0];
		positions.RemoveAt(0);
	}
	
	public static void Clear() {
		movers = null;
	}
	
	public static void Create(Unit u, Tile d) {
		UnitMover mover = new UnitMover(u, d);
		if (movers == null) {
			movers = new List<UnitMover>();	
		}
		
		movers.Add(mover);
	}
	
	public static void Update(float t) {
		if (movers == null) {
			return;	
		}
		
		List<UnitMover> cleanup = new List<UnitMover>();
		
		foreach(UnitMover m in movers) {
			if (m.Update_(t)) {
				cleanup.Add(m);	
			}
		}
		
		// Removal waits until after the loop because a List cannot change while foreach walks it.
		foreach(UnitMover m in cleanup) {
			movers.Remove(m);
		}
	}
	
	public static bool Animating() {
		if (movers == null) {
			return false;
		}
		return movers.Count > 0;
	}
	
	private bool Update_(float t) {	
		try {
			// Progress between waypoints grows by 2 x speed per second. Speed 4 at t = 0.1 adds
			// 0.8.
			d += t * s * 2f;
			
			while(d > 1f) {
				d --;
				if (positions.Count <= 0) {
					if (unit.stack <= 0) {
						spriteObject.transform.position = new Vector3(0f, 0f, 100f);
					}
					return true;
				}
				
				if (positions.Count <= 1) {
					if (unit.stack > 0) {
						spriteObject.transform.position = positions[0];
					} else {
						spriteObject.transform.position = new Vector3(0f, 0f, 100f);
					}
					return true;
				}
				
				current = positions[0];
				positions.RemoveAt(0);
			}
			
			if (positions.Count > 0) {
				spriteObject.transform.position = current * (1f - d) + positions[0] * d;
			}
		} catch (Exception e) {
			Debug.LogError(e);
		}
		
		return false;
	}
}
