/*
 * Short-lived floating icons: Add queues one at a point with 2 seconds of life, Update moves it
 * upward and removes it once expired, and Render draws each one in GUI space, fading it during its
 * last second.
 */
using System.Collections.Generic;
using UnityEngine;

class Popup
{	
	static List<Popup> popups;
	float x;
	float y;
	float life;
	int t;

	static public void Clear() {
		popups = null;
	}

	static public void Update(float t) {
		if (popups == null) {
			return;
		}
		// Expired popups are collected first and removed after the loop, because a list cannot be
		// changed while foreach is walking it.
		var deleted = new List<Popup>();
		foreach(var p in popups) {
			p.y += t * GameRenderer.GS;
			p.life -= t;
			if (p.life < 0) {
				deleted.Add (p);
			}
		}
		foreach(var p in deleted) {
			popups.Remove (p);
		}
	}
	
	static public void Add(float x, float y, int t) {
		var p = new Popup();
		p.x = x;
		p.y = y;
		p.t = t;
		p.life = 2.0f;	
		if (popups == null) {
			popups = new List<Popup>();
		}
		popups.Add(p);
	}

	static public float AdjustedScreenHeight {
		get { 
			return UnityEngine.Screen.height;			
		}
	}

	static public void Render() {
		if (popups == null) {
			return;
		}
		foreach(var pp in popups) {			
			// Unity screen y starts at the bottom while GUI y starts at the top, so y is flipped,
			// scaled to GameRenderer.screenPos, and the rect is centred on the point.
			var s = Camera.main.WorldToScreenPoint(new Vector3(pp.x, pp.y, 0.0f));
			var x = s.x * GameRenderer.screenPos.x / Screen.width;
			var y = (Screen.height - s.y) * GameRenderer.screenPos.y / AdjustedScreenHeight;
			var rect = new Rect(x - GameRenderer.GS / 2, y - GameRenderer.GS / 2, GameRenderer.GS, GameRenderer.GS);
			if (pp.life > 1.0f) {
				GUI.color = Color.white;			
			} else {
				GUI.color = new Color(1.0f, 1.0f, 1.0f, pp.life);
			}
			// The type code chooses the icon: 1, 5 and 6 draw crystals 0, 1 and 2, 3 draws XP and
			// 0 draws Coin. Any other code draws nothing.
			if (pp.t == 1) {
				Gfx.RenderCrystal(rect.x, rect.y, rect.width, 0);
			}
			if (pp.t == 5) {
				Gfx.RenderCrystal(rect.x, rect.y, rect.width, 1);
			}
			if (pp.t == 6) {
				Gfx.RenderCrystal(rect.x, rect.y, rect.width, 2);
			}
			if (pp.t == 3) {
				Gfx.DrawButton (rect, "XP");
			}
			if (pp.t == 0) {
				Gfx.DrawButton(rect, "Coin");
			}
		}
		// The colour is reset so that later GUI drawing is not left faded.
		GUI.color = Color.white;
	}
}
