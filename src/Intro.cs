/*
 * Plays an intro by panning a view rectangle across one texture and captioning each stop. Update
 * moves currentViewRect toward rects[state]. It advances state once the view has settled and
 * either four seconds have passed or the mouse button is down, and calls EndIntro after the last
 * entry. OnGUI reads the same state and rectangle to draw the cropped texture, a strip beneath it
 * and the caption lines.
 */
using UnityEngine;

public class Intro : MonoBehaviour {
	public Texture tex;
	public Texture pixel;
	UnityEngine.Rect currentViewRect;
	public static bool shownIntro;
	public Rect[] rects;
	/// <summary>
	/// Pan targets in normalized texture coordinates, one per entry in words, because state indexes
	/// both arrays.
	/// </summary>
	Rect[] baserects = new Rect[]{
		new Rect(0.05f, 0.74f, 0.36f, 0.205f),
		new Rect(0.41f, 0.73f, 0.19f, 0.215f),
		new Rect(0.6f, 0.62f, 0.36f, 0.33f),
		new Rect(0.46f, 0.63f, 0.15f, 0.1f),
		new Rect(0.25f, 0.5f, 0.21f, 0.24f),
		new Rect(0.05f, 0.5f, 0.2f, 0.23f),
		new Rect(0.05f, 0.26f, 0.26f, 0.24f),
		new Rect(0.31f, 0.32f, 0.3f, 0.18f),
		new Rect(0.61f, 0.32f, 0.35f, 0.3f),
		new Rect(0.29f, 0f, 0.71f, 0.35f)
	};
	int state;
	string[] words = new string[]{
		"For time immorial",
		"the pixel lands had been ravaged",
		"by fearsome beasts and monsters.",
		"Yet there was hope",
		"the magic of the beasts was captured",
		"within powerful crystals.",
		"Heroes came forward",
		"raising castles to hold the crystal magic",
		"binding the beasts to become",
		"The Warlords of Magic"
	};
	float ticker;

	// Use this for initialization
	void Start () {
		rects = baserects;
		currentViewRect = new Rect(0.05f, 0.74f, 0.36f, 0.205f);
	}
	
	// Update is called once per frame
	void Update () {
		Rect target = rects[state];
		float x1 = currentViewRect.x;
		float y1 = currentViewRect.y;
		float x2 = x1 + currentViewRect.width;
		float y2 = y1 + currentViewRect.height;

		float tx1 = target.x;
		float ty1 = target.y;
		float tx2 = tx1 + target.width;
		float ty2 = ty1 + target.height;

		Vector2 p1 = new Vector2(x1, y1);
		// The size is stored with a negated height, and the y2 line below undoes that negation
		// when rebuilding the rect.
		Vector2 d1 = new Vector2(x2 - x1, y1 - y2);
		Vector2 p2 = new Vector2(tx1, ty1);
		Vector2 d2 = new Vector2(tx2 - tx1, ty1 - ty2);

		// Position and size each move at most Time.deltaTime per frame, which is one texture width
		// per second, and snap to the target once they are closer than one step.
		float move = Time.deltaTime;
		bool moving = false;

		if ((p1 - p2).magnitude < move) {
			p1 = p2;
		} else {
			p1 += (p2 - p1).normalized * move;
			moving = true;
		}

		if ((d1 - d2).magnitude < move) {
			d1 = d2;
		} else {
			d1 += (d2 - d1).normalized * move;
			moving = true;
		}



		x1 = p1.x;
		y1 = p1.y;

		x2 = p1.x + d1.x;
		y2 = p1.y - d1.y;

		currentViewRect = new Rect(x1, y1, x2 - x1, y2 - y1);

		ticker += Time.deltaTime;
		if (!moving) {
			if (ticker > 4 || Input.GetMouseButton(0)) {
				// A timeout keeps any overrun and a click starts the next timer from zero, but time
				// spent panning also accumulates, so the next frame can advance almost immediately
				// after it settles.
				ticker = ticker > 4 ? ticker - 4 : 0;
				state++;
				// On the last entry, state is stepped back so later frames and OnGUI still index a
				// valid entry while the level loads.
				if (state >= words.Length) {
					state--;
					EndIntro();
				}
			}
		}
	}

	void OnGUI() {
		Vector2 screen = GameSetup.SetScreenMatrix();

		// Draw the image in the center of the screen.
		float vx = currentViewRect.width;
		float vy = currentViewRect.height;
		
		// Widens the sampled region to the screen's aspect ratio so the texture is not stretched.
		// For example, a 0.36 by 0.205 view on an 800 by 480 screen samples 0.36 by 0.216, centred
		// on the view.
		float sx = vx;
		float sy = (vx * screen.y / screen.x);
		
		if (sy < vy) {
			sy = vy;
			sx = (vy * screen.x / screen.y);
		}
		Rect r = new Rect(currentViewRect.x + currentViewRect.width/2 - sx/2,
		                  currentViewRect.y + currentViewRect.height/2 - sy/2,
		                  sx, sy);
		GUI.DrawTextureWithTexCoords(new Rect(0, 0, screen.x, screen.y), tex, r );

		vx = currentViewRect.width;
		vy = currentViewRect.height;
		sx = screen.x;
		// Finds the height the view takes when fitted to the screen; its lower edge on a centred
		// band becomes the top of the caption strip.
		sy = (currentViewRect.height * screen.x / currentViewRect.width);
		
		if (sy > screen.y) {
			sy = screen.y;
			sx = (currentViewRect.width * screen.y / currentViewRect.height);
		}
		
		float pixelBorder = (screen.y/2 + sy/2);


		GUI.color = Color.white;
		// Keeps at least 64 pixels for the caption. In the example above sy is about 456, so a
		// border of about 468 is clamped to 416.
		if (pixelBorder > screen.y - 64) {
			pixelBorder = screen.y - 64;
		}
		GUI.DrawTexture(new Rect(0, pixelBorder, screen.x, screen.y - pixelBorder), pixel);
		GUI.color = Color.black;

		// Captions build up in groups of three: state 4 gives sw 1 and shows entries 3 and 4,
		// while state 9 shows entry 9 alone.
		int sw = state % 3;
		string show = string.Empty;
		for (int i = state - sw; i <= state; i++) {
			show += words[i] + "\n";
		}
		GUI.skin.label.alignment = TextAnchor.UpperCenter;
		GUI.Label(new Rect(0, pixelBorder, screen.x, screen.y - pixelBorder), show);
	}

	void EndIntro() {
		shownIntro = true;
		Application.LoadLevel(0);
	}
}
