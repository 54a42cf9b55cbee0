// Stand-in for the Unity engine, a host that is not rebuilt: only the members that the game's
// scripts call, plus Host, which example/ uses to build scenes and run frames. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
	public class Object
	{
		public string name;
		internal bool destroyed;

		static bool Alive(Object o) => (object) o != null && !o.destroyed && !(o is Component c && c.gameObject.destroyed);

		// A destroyed object, or a component of one, compares equal to null and tests false.
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object o) => Alive(o);

		public static T FindObjectOfType<T>() where T : Component => Host.Active().Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
	}

	public class GameObject : Object
	{
		List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			SceneManager.GetActiveScene().objects.Add(this);
			SceneManager.GetActiveScene().roots.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Only the flag changes here: no OnEnable or OnDisable runs, unlike Unity.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		/// <summary>
		/// Unity calls Awake on a new MonoBehaviour as it is added; this stub calls nothing, and
		/// scene objects get Awake from Host.Load instead.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		// The object itself and its active children, depth-first.
		public T[] GetComponentsInChildren<T>() => Host.Walk(new[] { gameObject }).SelectMany(o => o.GetComponents<T>()).ToArray();
	}

	public class Transform : Component
	{
		Transform parentTransform;
		Vector3 localPosition;
		internal List<GameObject> children = new List<GameObject>();

		// Re-parenting keeps the world position.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				var world = position;
				(parentTransform == null ? SceneManager.GetActiveScene().roots : parentTransform.children).Remove(gameObject);
				parentTransform = value;
				(value == null ? SceneManager.GetActiveScene().roots : value.children).Add(gameObject);
				position = world;
			}
		}

		/// <summary>
		/// Only parent offsets add up: there is no rotation or scale, which Unity applies.
		/// </summary>
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
	}

	// No sound device here: playing does nothing.
	public class AudioSource : Component
	{
		public void Play() { }
	}

	public class Sprite : Object
	{
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height) { }
	}

	public class SerializeField : Attribute
	{
	}

	public enum KeyCode
	{
		/// <summary>
		/// Only S, where Unity's KeyCode has a value for every key.
		/// </summary>
		S
	}

	public static class Input
	{
		// Set by the host for one frame.
		public static KeyCode? keyDown;

		public static bool GetKeyDown(KeyCode key) => keyDown == key;
	}

	public static class Time
	{
		public static float timeScale = 1;
		/// <summary>
		/// Host.Frame sets this to timeScale / 60, a fixed step, where Unity measures each frame's
		/// real time.
		/// </summary>
		public static float deltaTime { get; internal set; }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Mathf
	{
		public static int CeilToInt(float f) => (int) Math.Ceiling(f);
		public static float MoveTowards(float current, float target, float maxDelta) => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1;
		}

		public static Color white => new Color(1, 1, 1);
		public static Color red => new Color(1, 0, 0);
		public static Color green => new Color(0, 1, 0);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public float magnitude => (float) Math.Sqrt(x * x + y * y + z * z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistance)
		{
			var distance = (target - current).magnitude;
			return distance <= maxDistance ? target : current + (target - current) * (maxDistance / distance);
		}
	}
#pragma warning restore CS0660, CS0661

	// Kept in one file: the path in PLAYERPREFS_FILE, else PlayerPrefs.txt in the working directory.
	public static class PlayerPrefs
	{
		static string loadedPath;
		static Dictionary<string, string> prefs;

		static Dictionary<string, string> Prefs()
		{
			var path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";
			if(path != loadedPath)
			{
				loadedPath = path;
				prefs = File.Exists(path) ? File.ReadLines(path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
			}
			return prefs;
		}

		/// <summary>
		/// Each set rewrites the whole file at once, where Unity writes the preferences on
		/// PlayerPrefs.Save or on quit.
		/// </summary>
		static void Set(string key, IFormattable value)
		{
			Prefs()[key] = value.ToString(null, CultureInfo.InvariantCulture);
			File.WriteAllLines(loadedPath, prefs.Select(p => p.Key + "\t" + p.Value));
		}

		public static int GetInt(string key, int defaultValue = 0) => Prefs().TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Prefs().TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);

		public static void DeleteAll()
		{
			Prefs().Clear();
			File.WriteAllText(loadedPath, "");
		}
	}

	/// <summary>
	/// Does the engine's part for example/: builds the registered scenes and runs frames of 1/60 s.
	/// </summary>
	public static class Host
	{
		// Scene builders by build index, registered by the example.
		public static Action[] scenes;

		// The active objects below the given ones, depth-first.
		public static IEnumerable<GameObject> Walk(IEnumerable<GameObject> objects) => objects.Where(o => o.activeSelf).SelectMany(o => Walk(o.Children()).Prepend(o));
		public static IEnumerable<GameObject> Active() => Walk(SceneManager.GetActiveScene().GetRootGameObjects());

		// Unloads the active scene, builds scene index, then calls each behaviour's Awake.
		public static void Load(int index)
		{
			var old = SceneManager.GetActiveScene();
			foreach(var o in old.objects)
			{
				foreach(var behaviour in o.GetComponents<MonoBehaviour>()) behaviour.Call("OnDestroy");
				o.destroyed = true;
			}
			SceneManager.active = new Scene { buildIndex = index };
			scenes[index]();
			foreach(var behaviour in Behaviours()) behaviour.Call("Awake");
		}

		static List<MonoBehaviour> Behaviours() => Active().SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();

		// Start once before the first Update, Update while active; a scene asked for is loaded at the end.
		public static void Frame()
		{
			Time.deltaTime = Time.timeScale / 60;
			var behaviours = Behaviours();
			foreach(var behaviour in behaviours.Where(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Call("Start");
			}
			foreach(var behaviour in behaviours.Where(b => b.gameObject.activeInHierarchy)) behaviour.Call("Update");
			Input.keyDown = null;
			if(SceneManager.pending is int index)
			{
				SceneManager.pending = null;
				Load(index);
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public class Scene
	{
		internal List<GameObject> roots = new List<GameObject>();
		internal List<GameObject> objects = new List<GameObject>();
		public int buildIndex { get; internal set; }

		public GameObject[] GetRootGameObjects() => roots.ToArray();
	}

	public static class SceneManager
	{
		internal static Scene active = new Scene();
		internal static int? pending;

		public static Scene GetActiveScene() => active;
		public static void LoadScene(int index) => pending = index;
	}
}
