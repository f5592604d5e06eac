// Stand-in for the Unity engine, a host that cannot run here: only the members that LeerSensoresWithOutPanels
// calls, and Player, which does the player's part (the scene, frames, key presses, the lines GL drew).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public static implicit operator bool(Object exists)
		{
			return !ReferenceEquals(exists, null);
		}
	}

	public class Component : Object
	{
	}

	public class Transform
	{
		public Vector3 position, localScale;
	}

	public class GameObject : Object
	{
		List<Component> components = new List<Component>();
		public Transform transform = new Transform();
		public string tag;

		public GameObject(string name)
		{
			Player.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return (T)(object)components.Find(c => c is T);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Player.objects.FindAll(o => o.tag == tag).ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Player.objects.Find(o => o.tag == tag);
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		// As in Unity, the coroutine runs at once up to its first yield.
		public void StartCoroutine(string methodName)
		{
			IEnumerator routine = (IEnumerator)Player.Call(this, methodName);
			if (routine.MoveNext())
				Player.coroutines.Add(routine);
		}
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
	}

	public struct Color
	{
		public float r, g, b;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color blue { get { return new Color(0, 0, 1); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color white { get { return new Color(1, 1, 1); } }
	}

	public class Material : Object
	{
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public static class GL
	{
		public const int LINES = 1;
		static Color current;
		static Vector3? first;

		public static void Begin(int mode)
		{
			first = null;
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
			current = c;
		}

		// In LINES mode each two vertices make one segment.
		public static void Vertex3(float x, float y, float z)
		{
			if (first == null)
				first = new Vector3(x, y, z);
			else
			{
				Player.Lines.Add((first.Value, new Vector3(x, y, z), current));
				first = null;
			}
		}
	}

	public enum KeyCode { Space, RightArrow, LeftArrow, RightControl }

	public static class Input
	{
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
	}

	public static class Application
	{
		public static int targetFrameRate;
	}

	public static class Time
	{
		static System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}

	// The player's part, which Unity does and this stand-in leaves to the start and the tests.
	public static class Player
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<IEnumerator> coroutines = new List<IEnumerator>();
		// The segments GL drew in the last frame, each with its colour.
		public static List<(Vector3 from, Vector3 to, Color color)> Lines = new List<(Vector3, Vector3, Color)>();

		public static int Coroutines { get { return coroutines.Count; } }

		// Seen by Input.GetKeyDown in the next frame only.
		public static void PressKey(KeyCode key)
		{
			Input.next.Add(key);
		}

		// One frame in Unity's order: Start once before the first Update, Update, each coroutine waiting on its
		// yield return null, then OnPostRender.
		public static void Frame()
		{
			Input.down = Input.next;
			Input.next = new HashSet<KeyCode>();
			Lines.Clear();
			List<IEnumerator> waiting = new List<IEnumerator>(coroutines);
			List<MonoBehaviour> scripts = objects.ConvertAll(o => o.GetComponent<MonoBehaviour>()).FindAll(s => s != null);
			foreach (MonoBehaviour script in scripts)
			{
				if (!script.started)
					Call(script, "Start");
				script.started = true;
				Call(script, "Update");
			}
			foreach (IEnumerator routine in waiting)
				if (!routine.MoveNext())
					coroutines.Remove(routine);
			foreach (MonoBehaviour script in scripts)
				Call(script, "OnPostRender");
		}

		public static void Clear()
		{
			objects.Clear();
			coroutines.Clear();
			Lines.Clear();
		}

		internal static object Call(MonoBehaviour script, string method)
		{
			MethodInfo info = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return info == null ? null : info.Invoke(script, null);
		}
	}
}
