/*
 * Draws game graphics through Unity's immediate-mode GUI, placing one sprite-sheet cell or texture
 * region into a screen rectangle per call. Four sprite sheets and a one-pixel texture are loaded
 * from Resources on first use and cached in static fields, so the methods can be called in any
 * order, and methods that use the same sheet share its cache. Sheet draws look up a row by name
 * and a cell by index, and the animated draws derive the cell from elapsed time. XpBar builds a
 * bar from the pixel texture and then calls DrawButton for its icon.
 */
using UnityEngine;

public class Gfx {
	/// <summary>
	/// Each cache is filled the first time a method that needs it runs, and every later call reuses
	/// it.
	/// </summary>
	private static Texture crystalTexture = null;
	private static RagePixelSpriteSheet shieldTexture = null;
	private static RagePixelSpriteSheet unitTexture = null;
	private static RagePixelSpriteSheet runeTexture = null;

	/// <summary>
	/// Vertical UV step between frames of the size-3 crystal animation, equal to that frame's UV
	/// height; because it is public and static, changing it moves the source region of every frame
	/// after frame 0.
	/// </summary>
	public static float diamondOffset = 0.156F;
	
	private static Texture pixel;
	public static Texture Pixel {
		get {
			if( pixel == null ) {
				pixel = Resources.Load("pixel") as Texture2D;
			}
			return pixel;
		}
	}
	public static void RenderDiamond( float x, float y, float s ) {
		RenderCrystal( x, y, s, 3 );
	}

	/// <summary>
	/// Centers the chosen crystal in the s-by-s square at (x, y); its width is s * 0.5, times 1.4
	/// for size 2 and times 2 for size 3, and any other crystalSize keeps the default region.
	/// </summary>
	public static void RenderCrystal( float x, float y, float s, int crystalSize ) {
		if( crystalTexture == null ) {
			crystalTexture = Resources.Load("Crystals") as Texture;
		}
		Rect uv = new Rect(0, 0.9F, 0.1F, 0.1F);

		float crystalSz = s * 0.5f;
		if( crystalSize == 1 ) {
			uv = new Rect(0.1F, 0.9F, 0.1F, 0.1F);
		}
		if( crystalSize == 2 ) {
			uv = new Rect(0.2F, 0.86F, 0.14F, 0.14F);
			crystalSz *= 1.4F;
		}
		if( crystalSize == 3 ) {
            // Cycles frames 0 to 5 at 21 per second of level time, so the animation restarts with
            // each level; frame 2 gives a UV y of 0.842 - 0.312 = 0.53.
            int frame = (int)(Time.timeSinceLevelLoad * 21) % 6;
            uv = new Rect(0.34F, 0.82F - diamondOffset * frame + 0.022F, 0.2F, 0.156F);
            crystalSz *= 2.0F;
        }

		// Height follows the region's aspect ratio, so size 3 draws s wide and s * 0.156 / 0.2 =
		// 0.78s tall; both offsets center a square of side crystalSz, and any extra or missing
		// height changes only the bottom edge.
		Rect pos = new Rect(x + (s - crystalSz) / 2, y + (s - crystalSz) / 2, crystalSz, crystalSz * uv.height / uv.width);
		GUI.DrawTextureWithTexCoords(pos, crystalTexture, uv);
	}

	public static void DrawUnit( Rect position, string unitName ) {
		if( unitTexture == null ) {
			// The unit sheet comes from the sprite component on the BaseSprite prefab, and
			// DrawSelector shares this cache.
			unitTexture = ( Resources.Load("BaseSprite") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, unitTexture.atlas.mainTexture, unitTexture.GetRowByName( unitName ).cells[0].uv );
	}
    public static void DrawSelector( Rect position, int id ) {
		if( unitTexture == null ) {
			unitTexture = ( Resources.Load("BaseSprite") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, unitTexture.atlas.mainTexture, unitTexture.GetRowByName( "Selector" ).cells[id].uv );
	}
    public static void DrawScoreMarker(Rect position, int score) {
        if (shieldTexture == null) {
            shieldTexture = (Resources.Load("ShieldSprite") as GameObject).GetComponent<RagePixelSprite>().spriteSheet;
        }
        // The cell grows with the square root of the score: 2500 gives sqrt 50 / 10 = cell 5, and
        // a score of 10000 or more reaches cell 10. The clamps keep the index in 0..10 whatever
        // the cast yields, including for a negative score whose square root is NaN.
        int frame = (int)(Mathf.Sqrt(score) / 10);
        if( frame > 10 ) { frame = 10; }
        if( frame < 0 ) { frame = 0; }
        GUI.DrawTextureWithTexCoords(position, shieldTexture.atlas.mainTexture, shieldTexture.GetRowByName("Leadership").cells[frame].uv);

    }
    public static void DrawShield( Rect position, string shieldName ) {
		if( shieldTexture == null ) {
			shieldTexture = ( Resources.Load("ShieldSprite") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, shieldTexture.atlas.mainTexture, shieldTexture.GetRowByName( shieldName ).cells[0].uv );

	}
	public static void DrawIcon( Rect position, int iconId ) {
		if( shieldTexture == null ) {
			shieldTexture = ( Resources.Load("ShieldSprite") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, shieldTexture.atlas.mainTexture, shieldTexture.GetRowByName( "Icon" ).cells[iconId].uv );
	}
	public static void DrawRune( Rect position, int id ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Rune" ).cells[id].uv );
	}
    public static void DrawButton(Rect position, string id) {
        if (runeTexture == null) {
            runeTexture = (Resources.Load("ButtonSprites") as GameObject).GetComponent<RagePixelSprite>().spriteSheet;
        }
        GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName(id).cells[0].uv);

    }
	public static void DrawRating( Rect position, int frame ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Rating" ).cells[frame].uv );
	}
	public static void DrawDifficulty( Rect position, int frame ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}

		// Fits a square whose side is the shorter side, centered in position, so the cell is not
		// stretched; a 40x20 rect gives a 20x20 square shifted 10 to the right.
		float size = position.height;
		if( position.width < position.height ) {
			size = position.width;
		}
		position = new Rect( position.x + position.width / 2 - size / 2, position.y + position.height / 2 - size / 2, size, size);

		GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Difficulty" ).cells[frame].uv );
	}
	public static void DrawMapSize( Rect position, int frame ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}

		// Uses the same centered square fit as DrawDifficulty.
		float size = position.height;
		if( position.width < position.height ) {
			size = position.width;
		}
		position = new Rect( position.x + position.width / 2 - size / 2, position.y + position.height / 2 - size / 2, size, size);

		GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "MapSize" ).cells[frame].uv );
	}
	public static void DrawChest( Rect position, bool open ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		if( !open ) {
			GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Chest" ).cells[0].uv );
		} else {
			// An open chest loops over cells 1 to 4 at ten per second of real time, which keeps
			// running when the time scale is zero; cell 0 is the closed image.
			int frame = ( (int)(Time.realtimeSinceStartup * 10) % 4) + 1;
			GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Chest" ).cells[frame].uv );
		}
	}
	public static void DrawHammer( Rect position ) {
		if( runeTexture == null ) {
			runeTexture = ( Resources.Load("ButtonSprites") as GameObject ).GetComponent<RagePixelSprite>().spriteSheet;
		}
		// Loops over cells 0 to 2 at ten per second of real time.
		int frame = (int)(Time.realtimeSinceStartup * 10) % 3;
		GUI.DrawTextureWithTexCoords(position, runeTexture.atlas.mainTexture, runeTexture.GetRowByName( "Hammer" ).cells[frame].uv );
	}

	/// <summary>
	/// Splits xpRect into a left square for the XP button and a bar in the remaining width, where
	/// rat is the filled fraction and a rat of 1 or more is drawn full in yellow.
	/// </summary>
	public static void XpBar( Rect xpRect, float rat ) {
		if( pixel == null ) {
			pixel = Resources.Load("pixel") as Texture2D;
		}
		// For a 100x20 rect, the black back is 80 wide at x + 20, and a rat of 0.5 fills (80 - 2)
		// * 0.5 = 39 pixels inside a one-pixel border.
		float barLen = xpRect.width - xpRect.height;
		GUI.color = Color.black;
		GUI.DrawTexture(new Rect( xpRect.x + xpRect.height, xpRect.y + 1, barLen, xpRect.height - 2 ), pixel );
		if( rat < 1f ) {
			barLen = ( barLen - 2 ) * rat;
			GUI.color = Color.green;
		} else {
			barLen -= 2;
			GUI.color = Color.yellow;
		}
		GUI.DrawTexture(new Rect( xpRect.x + xpRect.height + 1, xpRect.y + 2, barLen, xpRect.height - 4 ), pixel );
		// Resets the tint so the XP button and any later GUI drawing are not tinted green or
		// yellow.
		GUI.color = Color.white;
		DrawButton(new Rect( xpRect.x, xpRect.y, xpRect.height, xpRect.height ), "XP" );
	}
}
