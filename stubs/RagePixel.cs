// Stand-in for the RagePixel sprite plugin. It is not the plugin: a sprite keeps the name, frame,
// tint, size and animation state it is given and draws nothing, and a sprite sheet is blank, with
// a row of blank cells for any name that is asked for.
using System.Collections.Generic;
using UnityEngine;

public interface IRagePixel {
	void SetSprite(string name);
	void SetSprite(string name, int frame);
	void SetTintColor(Color color);
	void SetSize(int width, int height);
	void PlayAnimation();
	void StopAnimation();
}

public class RagePixelSprite : MonoBehaviour, IRagePixel {
	public enum AnimationMode { PlayOnce, Loop }

	public RagePixelSpriteSheet spriteSheet = new RagePixelSpriteSheet();
	public AnimationMode animationMode;
	public string spriteName;
	public int frame;
	public Color tint = Color.white;
	public int width, height;
	public bool playing;

	public void SetSprite(string name) { SetSprite(name, 0); }
	public void SetSprite(string name, int frame) {
		spriteName = name;
		this.frame = frame;
	}
	public void SetTintColor(Color color) { tint = color; }
	public void SetSize(int width, int height) {
		this.width = width;
		this.height = height;
	}
	public void PlayAnimation() { playing = true; }
	public void StopAnimation() { playing = false; }
}

public class RagePixelRow {
	public RagePixelCell[] cells = new RagePixelCell[16];
}

public class RagePixelSpriteSheet {
	public Material atlas = new Material();
	Dictionary<string, RagePixelRow> rows = new Dictionary<string, RagePixelRow>();

	public RagePixelRow GetRowByName(string name) {
		RagePixelRow row;
		if (!rows.TryGetValue(name, out row)) {
			row = new RagePixelRow();
			for (int i = 0; i < row.cells.Length; i++) {
				row.cells[i] = new RagePixelCell();
			}
			rows[name] = row;
		}
		return row;
	}
}
