/*
 * Represents one map cell: its terrain code, any unit or castle on it, a terrain sprite and a
 * tinted overlay that shows whether the cell is in vision. Cells are created only through the
 * static factories, and each factory builds a new Tile with fresh sprite objects, except Void,
 * which returns one shared instance with no sprites. The predicates classify terrain and
 * occupancy, and SetPosition places both sprites on a 16-unit grid.
 */
using UnityEngine;

public class Tile  {
	public Pos position;
	public int terrain;
	public Unit unit;
	public Castle castle;
	
	public Tile prev;
	/// <summary>
	/// Terrain codes stored in terrain; a code with no sprite name of its own below, such as ROUGH,
	/// is drawn as Dirt.
	/// </summary>
	public static int VOID = 0;
	public static int OPEN = 1;
	public static int FOREST = 2;
	public static int MOUNTAIN = 3;
	public static int RIVER = 4;
	public static int BRIDGE = 5;
	public static int ROAD = 6;
	public static int CASTLE = 7;
	public static int LAKE = 8;
	public static int ROUGH = 9;
	
	public bool IsOpenGround {
		get {
			if( terrain == OPEN || terrain == ROUGH || terrain == ROAD || terrain == RIVER || terrain == BRIDGE ) {
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// False for mountains, lakes and any cell holding a unit or castle; every other terrain,
	/// including forest, river and VOID, counts as empty.
	/// </summary>
	public bool Empty {
		get {
			if( terrain == MOUNTAIN ) { return false; }
			if( terrain == LAKE ) { return false; }
			if( unit != null ) { return false; }
			if( castle != null ) { return false; }
			
			return true;
		}
	}
	public bool IsRoad {
		get {
			if( terrain == ROAD || terrain == BRIDGE ) {
				return true;
			}
			return false;
		}
	}
	public bool IsRough {
		get {
			return terrain == ROUGH;
		}
	}
	public bool IsSlow {
		get {
			if( terrain == FOREST || terrain == RIVER ) {
				return true;
			}
			return false;
		}
	}
	public bool Occupied {
		get {
			return unit != null;
		}
	}
	public bool IsCastle {
		get {
			return castle != null;
		}
	}
	/// <summary>
	/// Puts the terrain sprite at depth 10 and the overlay at depth 1, so a cell at (3, 2) lands at
	/// (48, 32); the void tile has no sprite objects and only stores the position.
	/// </summary>
	public void SetPosition( Pos pos ) {
		position = pos;
		if( spriteObject != null ) {
			spriteObject.transform.position = new Vector3(pos.x * 16, pos.y * 16, 10);
			visionObject.transform.position = new Vector3(pos.x * 16, pos.y * 16, 1);
		}
	}
	
	/// <summary>
	/// Counts Open tiles built so far across all instances, giving them varied frames.
	/// </summary>
	static int tId;
	public static GameObject baseSprite = null;
	public IRagePixel sprite;
	public IRagePixel visionSprite;
	GameObject spriteObject;
	GameObject visionObject;

	Tile( int terrainType ) {
		position = null;
		terrain = terrainType;
		unit = null;
		castle = null;
		// Both sprites use the sheet from the TerrainSprite prefab, which is loaded once into
		// baseSprite.
		if( terrain != VOID ) {
			if( baseSprite == null ) {
				baseSprite = Resources.Load("TerrainSprite") as GameObject;
			}
			RagePixelSpriteSheet sheet = baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
			spriteObject = new GameObject();
			spriteObject.AddComponent<RagePixelSprite>();
			spriteObject.GetComponent<RagePixelSprite>().spriteSheet = sheet;
			spriteObject.GetComponent<RagePixelSprite>().animationMode = RagePixelSprite.AnimationMode.Loop;
			sprite = spriteObject.GetComponent<RagePixelSprite>();
		
			visionObject = new GameObject();
			visionSprite = visionObject.AddComponent<RagePixelSprite>();
			visionObject.GetComponent<RagePixelSprite>().spriteSheet = sheet;
			visionSprite.SetSprite("Dirt");
			// The overlay starts opaque dark grey, matching vision = false, so the first
			// SetVision(true) call takes effect.
			visionSprite.SetTintColor( new Color( 0.3F, 0.3F, 0.3F, 1F ) );
			vision = false;
		
			string name = "Dirt";
			int tileFrame = 0;
			if( terrain == CASTLE ) {
				name = "Open";
			}
			if( terrain == OPEN ) {
				name = "Open";
				// Every 13th Open tile built, at counter values 0, 13, 26 and so on, uses frame 1
				// instead of frame 0.
				if( tId++ % 13 == 0 ) {
					tileFrame = 1;
				}
			}
			if( terrain == FOREST ) {
				name = "Forest";
			}
			if( terrain == MOUNTAIN ) {
				name = "Mountain";
			}
			if( terrain == RIVER ) {
				name = "River";
			}
			if( terrain == ROAD ) {
				name = "Road";
			}
			if( terrain == BRIDGE ) {
				name = "Bridge";
			}
			if( terrain == LAKE ) {
				name = "Lake";
				sprite.PlayAnimation();
			}
			sprite.SetSprite( name, tileFrame );
			visionSprite.SetSprite( name );
		}
	}
	public bool vision;
	/// <summary>
	/// Retints only on a change: in vision the overlay's alpha is 0 so the terrain shows through,
	/// and otherwise it is opaque grey at 0.3.
	/// </summary>
	public void SetVision( bool v ) {
		if( v != vision ) {
			vision = v;
			if( vision ) {
				visionSprite.SetTintColor( new Color( 0.5F, 0.5F, 0.5F, 0.0F ));
			} else {
				visionSprite.SetTintColor( new Color( 0.3F, 0.3F, 0.3F, 1.0F ))
					;
			}
		}
	}
	
	public bool IsForest {
		get {
			return terrain == FOREST;
		}
	}
	
	/// <summary>
	/// Each access builds a new Tile with new GameObjects, so read it once per cell.
	/// </summary>
	public static Tile Open {
		get {
			return new Tile(OPEN);
		}
	}
	public static Tile Mountain {
		get {
			return new Tile(MOUNTAIN);
		}
	}
	public static Tile Forest {
		get {
			return new Tile(FOREST);
		}
	}
	public static Tile River {
		get {
			return new Tile(RIVER);
		}		
	}
	public static Tile Bridge {
		get {
			return new Tile(BRIDGE);
		}
	}
	public static Tile Road {
		get {
			return new Tile(ROAD);
		}
	}
	public static Tile Lake {
		get {
			return new Tile(LAKE);
		}
	}
	public static Tile Rough {
		get {
			return new Tile(ROUGH);
		}
	}
	/// <summary>
	/// The terrain sprite shows Open, while the overlay shows the Castle cell tileFrame with its
	/// animation stopped.
	/// </summary>
	public static Tile Castle( Castle castle, int tileFrame ) {
		Tile res = new Tile(CASTLE);
		res.visionSprite.SetSprite("Castle", tileFrame);
		res.visionSprite.StopAnimation();
		res.castle = castle;
		return res;
	}
	static Tile voidTile = null;
	/// <summary>
	/// Built on first access at (-1, -1) and shared afterwards, so any state set on it is seen by
	/// every caller.
	/// </summary>
	public static Tile Void {
		get {
			if( voidTile == null ) {
				voidTile = new Tile(VOID);
				voidTile.position = new Pos(-1,-1);
			}
			return voidTile;
		}
	}
}
