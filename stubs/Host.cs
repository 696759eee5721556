// Stand-in for the engine's player loop. It builds the two scenes the game expects, runs frames
// (Awake and Start once, then Update and OnGUI on every live MonoBehaviour) and plays a script of
// input commands read one a line: frames N, click TEXT, tap X Y, tapworld X Y, drag X1 Y1 X2 Y2
// and screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Host {
	static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

	public static void Main() {
		Run(Console.In);
	}

	public static void Run(TextReader script) {
		LoadScene(0);
		string line;
		while ((line = script.ReadLine()) != null) {
			Command(line.Trim());
		}
		// As the engine does when the game quits.
		PlayerPrefs.Save();
	}

	public static void Command(string line) {
		string[] words = line.Split(' ');
		if (words[0] == "frames") {
			for (int i = int.Parse(words[1]); i > 0; i--) {
				Frame();
			}
		} else if (words[0] == "click") {
			GUI.click = line.Substring(6);
			Frame();
			if (GUI.click != null) {
				Console.WriteLine("no button \"" + GUI.click + "\" was drawn");
			}
			GUI.click = null;
		} else if (words[0] == "tap") {
			Tap(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0));
		} else if (words[0] == "tapworld") {
			Tap(Camera.main.WorldToScreenPoint(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0)));
		} else if (words[0] == "drag") {
			Drag(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0), new Vector3(float.Parse(words[3]), float.Parse(words[4]), 0));
		} else if (words[0] == "screen") {
			foreach (string d in GUI.drawn) {
				Console.WriteLine(d);
			}
			if (Camera.main != null) {
				Vector3 c = Camera.main.transform.position;
				Console.WriteLine("camera (" + c.x + ", " + c.y + ")");
			}
		} else if (line.Length > 0 && !line.StartsWith("#")) {
			Console.WriteLine("unknown command: " + line);
		}
	}

	// A press and release at one point; as in the engine, a GUI button takes it as it ends.
	static void Tap(Vector3 p) {
		Press(p);
		GUI.tap = new Vector2(p.x, Screen.height - p.y);
		Release();
		GUI.tap = null;
	}

	// A press at a that moves in even steps to b and is released there; it presses no button.
	static void Drag(Vector3 a, Vector3 b) {
		Press(a);
		for (int i = 1; i <= 5; i++) {
			Input.mousePosition = a + (b - a) * (i / 5f);
			Frame();
		}
		Release();
	}

	static void Press(Vector3 p) {
		Input.mousePosition = p;
		Input.down = Input.held = true;
		Frame();
		Input.down = false;
	}

	static void Release() {
		Input.held = false;
		Input.up = true;
		Frame();
		Input.up = false;
	}

	// Scene 0 is the menu, scene 1 the intro.
	public static void LoadScene(int level) {
		foreach (GameObject go in GameObject.scene.ToArray()) {
			go.DestroyNow();
		}
		started.Clear();
		Time.levelFrame = Time.frame;
		if (level == 0) {
			GameObject camera = new GameObject();
			camera.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
			new GameObject().AddComponent<GameSetup>();
			GameObject ads = new GameObject();
			ads.AddComponent<AdRunner>().adMob = ads.AddComponent<AdMobPlugin>();
		} else {
			Intro intro = new GameObject().AddComponent<Intro>();
			intro.tex = new Texture2D(1, 1);
			intro.pixel = Resources.Load("pixel") as Texture;
		}
	}

	public static void Frame() {
		List<MonoBehaviour> live = new List<MonoBehaviour>();
		foreach (GameObject go in GameObject.scene) {
			foreach (Component c in go.components) {
				if (c is MonoBehaviour) {
					live.Add((MonoBehaviour)c);
				}
			}
		}
		foreach (MonoBehaviour b in live) {
			if (started.Add(b)) {
				Call(b, "Awake");
				Call(b, "Start");
			}
		}
		foreach (MonoBehaviour b in live) {
			Call(b, "Update");
		}
		GUI.drawn.Clear();
		foreach (MonoBehaviour b in live) {
			Call(b, "OnGUI");
		}
		Time.frame++;
		foreach (KeyValuePair<UnityEngine.Object, int> d in UnityEngine.Object.doomed.ToArray()) {
			if (d.Value <= Time.frame) {
				UnityEngine.Object.doomed.Remove(d);
				d.Key.DestroyNow();
			}
		}
		if (Application.levelToLoad >= 0) {
			int level = Application.levelToLoad;
			Application.levelToLoad = -1;
			LoadScene(level);
		}
	}

	static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

	static void Call(MonoBehaviour b, string name) {
		string key = b.GetType().FullName + "." + name;
		MethodInfo m;
		if (!methods.TryGetValue(key, out m)) {
			m = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			methods[key] = m;
		}
		if (m != null && b.gameObject != null && b.gameObject.components.Contains(b)) {
			m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
