// Stand-in for the Unity engine. It is not the engine: it holds only the members that the game's
// scripts call, keeps the scene as a plain list of objects, records what the immediate-mode GUI
// draws instead of rendering it, and keeps PlayerPrefs in a file. stubs/Host.cs runs its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public Vector2 normalized { get { float m = magnitude; return m > 0 ? new Vector2(x / m, y / m) : new Vector2(0, 0); } }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public bool Contains(Vector2 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
		public override string ToString() { return "(" + x + ", " + y + ", " + width + ", " + height + ")"; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color yellow { get { return new Color(1f, 0.92f, 0.016f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, MiddleCenter }

	public static class Mathf {
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
	}

	public static class Random {
		static System.Random random = new System.Random();
		// The upper bound is excluded, and min is returned when the range is empty.
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
	}

	public static class Handheld {
		// A device: there is nothing to vibrate here.
		public static void Vibrate() { }
	}

	public static class Screen {
		public static int width { get { return 800; } }
		public static int height { get { return 480; } }
	}

	public static class Time {
		internal static int frame, levelFrame;
		public static float deltaTime { get { return 0.05f; } }
		public static float timeSinceLevelLoad { get { return (frame - levelFrame) * deltaTime; } }
		public static float realtimeSinceStartup { get { return frame * deltaTime; } }
	}

	// One press of button 0: down on its first frame, held until it ends, up on the frame it ends.
	public static class Input {
		internal static bool down, held, up;
		public static Vector3 mousePosition;
		public static bool GetMouseButton(int button) { return held && button == 0; }
		public static bool GetMouseButtonDown(int button) { return down && button == 0; }
		public static bool GetMouseButtonUp(int button) { return up && button == 0; }
	}

	public static class Application {
		internal static int levelToLoad = -1;
		// As in the engine, the level changes at the end of the frame.
		public static void LoadLevel(int level) { levelToLoad = level; }
	}

	public class Object {
		internal static List<KeyValuePair<Object, int>> doomed = new List<KeyValuePair<Object, int>>();

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			doomed.Add(new KeyValuePair<Object, int>(obj, Time.frame + (int)Math.Ceiling(t / Time.deltaTime)));
		}
		internal virtual void DestroyNow() { }

		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in GameObject.scene) {
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c)) {
						return c;
					}
				}
			}
			return null;
		}

		// Only empty objects are instantiated by the game, so the copy is a new empty object.
		public static Object Instantiate(Object original) { return new GameObject(); }
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		internal override void DestroyNow() { gameObject.components.Remove(this); }
	}

	public class MonoBehaviour : Component { }

	public class GameObject : Object {
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject() {
			transform = new Transform();
			transform.gameObject = this;
			scene.Add(this);
		}
		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public T GetComponent<T>() where T : Component {
			foreach (Component c in components) {
				if (c is T) {
					return (T)c;
				}
			}
			return null;
		}
		// Children go with their parent.
		internal override void DestroyNow() {
			scene.Remove(this);
			foreach (Transform child in transform.children.ToArray()) {
				child.gameObject.DestroyNow();
			}
		}
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform parent_;
		public Vector3 localPosition;
		public Transform parent {
			get { return parent_; }
			set {
				if (parent_ != null) parent_.children.Remove(this);
				Vector3 p = position;
				parent_ = value;
				if (value != null) value.children.Add(this);
				position = p;
			}
		}
		// Children follow their parent's position; nothing here rotates or scales.
		public Vector3 position {
			get { return parent_ == null ? localPosition : parent_.position + localPosition; }
			set { localPosition = parent_ == null ? value : value - parent_.position; }
		}
	}

	// An orthographic camera looking down the z axis, centred on its position.
	public class Camera : MonoBehaviour {
		public float orthographicSize = 120;
		public static Camera main { get { return FindObjectOfType(typeof(Camera)) as Camera; } }
		float Scale { get { return Screen.height / (2 * orthographicSize); } }
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) * Scale + Screen.width / 2, (p.y - c.y) * Scale + Screen.height / 2, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - Screen.width / 2) / Scale + c.x, (p.y - Screen.height / 2) / Scale + c.y, p.z + c.z);
		}
	}

	public class Texture : Object { }
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { }
	}
	public class TextAsset : Object {
		public string text;
	}
	public class Material : Object {
		public Texture mainTexture = new Texture2D(1, 1);
	}

	// Loads from the Resources folder beside the program: a .txt file is a TextAsset, a .png a
	// texture (the art here is blank, so its pixels are not read) and a .prefab a GameObject
	// outside the scene with the components named in the file, one a line.
	public static class Resources {
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) {
			Object o;
			if (loaded.TryGetValue(path, out o)) {
				return o;
			}
			string file = Path.Combine(folder, path);
			if (File.Exists(file + ".txt")) {
				TextAsset t = new TextAsset();
				t.text = File.ReadAllText(file + ".txt");
				o = t;
			} else if (File.Exists(file + ".png")) {
				o = new Texture2D(1, 1);
			} else if (File.Exists(file + ".prefab")) {
				GameObject go = new GameObject();
				GameObject.scene.Remove(go);
				foreach (string line in File.ReadAllLines(file + ".prefab")) {
					if (line.Trim().Length > 0) {
						Component c = (Component)Activator.CreateInstance(Type.GetType(line.Trim(), true));
						c.gameObject = go;
						go.components.Add(c);
					}
				}
				o = go;
			}
			loaded[path] = o;
			return o;
		}
	}

	// Kept in a JSON file, by default PlayerPrefs.json in the folder the game is started from
	// (the PLAYERPREFS environment variable names another).
	public static class PlayerPrefs {
		public static string file = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.json";
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) {
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue) {
			string v;
			return Values.TryGetValue(key, out v) ? int.Parse(v) : defaultValue;
		}
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static void Save() { File.WriteAllText(file, JsonSerializer.Serialize(Values)); }
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public static GUIStyle none = new GUIStyle();
	}

	public class GUISkin {
		public GUIStyle label = new GUIStyle();
		public GUIStyle[] customStyles = new GUIStyle[] { new GUIStyle() };
	}

	// Immediate-mode GUI: each call is recorded with its text and screen rect, and a button
	// reports a press for the caption or the point that the host hands it for this frame.
	public static class GUI {
		public static Color color = Color.white;
		public static bool enabled = true;
		public static GUISkin skin = new GUISkin();
		internal static List<string> drawn = new List<string>();
		internal static string click;
		internal static Vector2? tap;
		static List<Vector2> groups = new List<Vector2>();

		static Rect Place(Rect r) {
			foreach (Vector2 g in groups) {
				r.x += g.x;
				r.y += g.y;
			}
			return r;
		}
		static Rect Record(string kind, Rect r, string text) {
			r = Place(r);
			drawn.Add(kind + " \"" + text.Replace("\n", "\\n") + "\" " + r);
			return r;
		}

		public static void Label(Rect position, string text) { Record("label", position, text); }
		public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text); }
		public static void Box(Rect position, string text) { Record("box", position, text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, text); }
		public static bool Button(Rect position, string text) {
			Rect r = Record("button", position, text);
			if (!enabled) {
				return false;
			}
			if (click != null && click == text) {
				click = null;
				return true;
			}
			if (tap.HasValue && r.Contains(tap.Value)) {
				tap = null;
				return true;
			}
			return false;
		}
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void BeginGroup(Rect position) { groups.Add(new Vector2(position.x, position.y)); }
		public static void EndGroup() { groups.RemoveAt(groups.Count - 1); }
	}
}
