// Stand-in for the game engine (UnityEngine, UnityEngine.UI): only the members the scripts in src/ call, plus
// the engine's own part that the example and the tests drive (Engine: the scene, frame loop, coroutines,
// clicks and a scene reset). No rendering: objects, components and their state only.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		public static Object[] FindObjectsOfType(Type type)
		{
			Component[] found = Engine.objects.SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
			Object[] result = (Object[])Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return result;
		}
	}

	public enum PrimitiveType { Plane }

	public sealed class GameObject : Object
	{
		public string tag;
		public bool active = true;
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			transform = AddComponent<Transform>();
		}

		public Renderer renderer => GetComponent<Renderer>();

		public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

		internal Component Add(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			Engine.Added(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name);

		/// <summary>A plane has a renderer and a collider, as the engine's primitive does.</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject primitive = new GameObject(type.ToString());
			primitive.AddComponent<Renderer>();
			primitive.AddComponent<Collider>();
			return primitive;
		}

		/// <summary>This object and all objects under it.</summary>
		internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(child => child.gameObject.Tree()).Prepend(this);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => gameObject.Tree().SelectMany(o => o.components).OfType<T>().ToArray();
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class Animator : Component
	{
		/// <summary>The state last played.</summary>
		public string state;

		public void Play(string stateName)
		{
			state = stateName;
			Debug.Log(gameObject.name + " plays " + stateName);
		}
	}

	public class Material
	{
		public Texture mainTexture;
	}

	public class Texture
	{
		public int width, height;
	}

	public enum TextureFormat { PVRTC_RGBA4 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public override string ToString() => $"({x}, {y})";
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public static Quaternion identity => new Quaternion { w = 1 };
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 center => new Vector2(x + width / 2, y + height / 2);
		public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		public override string ToString() => $"(x {x}, y {y}, width {width}, height {height})";
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public static class GUI
	{
		/// <summary>Draws the button (recorded in Engine.buttons); true when this frame's click is inside it.</summary>
		public static bool Button(Rect position, string text)
		{
			Engine.buttons.Add((position, text));
			return Engine.click is Vector2 point && position.Contains(point);
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public enum RuntimePlatform { LinuxPlayer, Android }

	public static class Application
	{
		/// <summary>A setting: set it before the first script that reads it.</summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "ar-app");
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => Environment.MachineName;
	}

	public static class Time
	{
		/// <summary>The fixed frame time of the stand-in's frame loop.</summary>
		public static float deltaTime = 1f / 30;
	}

	public static class Resources
	{
		public static void UnloadUnusedAssets() { }
	}

	/// <summary>A GET of an http(s) URL through HttpClient, or a read of a file:// URL, running in the background.</summary>
	public class WWW : IDisposable
	{
		private static readonly HttpClient http = new HttpClient();
		private readonly Task task;
		private long received, total;
		public byte[] bytes;
		public string error;

		public WWW(string url)
		{
			task = Fetch(url);
		}

		private async Task Fetch(string url)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					bytes = await File.ReadAllBytesAsync(url.Substring("file://".Length));
					return;
				}
				using HttpResponseMessage response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
					return;
				}
				total = response.Content.Headers.ContentLength ?? 0;
				using Stream stream = await response.Content.ReadAsStreamAsync();
				MemoryStream memory = new MemoryStream();
				byte[] buffer = new byte[16384];
				int count;
				while ((count = await stream.ReadAsync(buffer)) > 0)
				{
					memory.Write(buffer, 0, count);
					received += count;
				}
				bytes = memory.ToArray();
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public bool isDone => task.IsCompleted;
		public float progress => isDone ? 1 : total > 0 ? (float)received / total : 0;

		public void Dispose() { }

		/// <summary>Takes a PNG's width and height from its header; other data leaves the texture as it is.</summary>
		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (bytes != null && bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				texture.width = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16));
				texture.height = BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20));
			}
		}
	}

	/// <summary>No Java here: each call is logged with its class, method and arguments. A call for an object
	/// gives an object of the same Java class, every other call null.</summary>
	public class AndroidJavaObject
	{
		protected readonly string className;

		public AndroidJavaObject(string className)
		{
			this.className = className;
		}

		public T Call<T>(string methodName, params object[] args) => Invoke<T>(methodName, args);

		protected T Invoke<T>(string methodName, object[] args)
		{
			Debug.Log("Java call " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className) : default;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T CallStatic<T>(string methodName, params object[] args) => Invoke<T>(methodName, args);
	}

	/// <summary>The engine's own part: the scene, the frame loop that calls the scripts' messages by name,
	/// coroutines, clicks and a scene reset.</summary>
	public static class Engine
	{
		public static readonly List<GameObject> objects = new List<GameObject>();
		/// <summary>The buttons drawn in the last frame.</summary>
		public static readonly List<(Rect rect, string text)> buttons = new List<(Rect, string)>();
		internal static Vector2? click;
		private static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
		private static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

		internal static void Added(Component component)
		{
			if (component is MonoBehaviour behaviour)
			{
				unstarted.Add(behaviour);
				Call(behaviour, "Awake");
			}
		}

		/// <summary>Start for new scripts, Update, the coroutines' next steps, then OnGUI.</summary>
		public static void Frame()
		{
			List<MonoBehaviour> starting = new List<MonoBehaviour>(unstarted);
			unstarted.Clear();
			foreach (MonoBehaviour behaviour in starting.Where(behaviour => behaviour))
			{
				Call(behaviour, "Start");
			}
			Send("Update");
			foreach ((MonoBehaviour owner, IEnumerator routine) coroutine in coroutines.ToList())
			{
				if (coroutine.owner && coroutine.routine.Current is WWW www && !www.isDone)
				{
					continue;
				}
				if (!coroutine.owner || !Step(coroutine.routine))
				{
					coroutines.Remove(coroutine);
				}
			}
			buttons.Clear();
			Send("OnGUI");
			click = null;
		}

		/// <summary>Runs frames until done is true or the seconds have passed; false on time-out.</summary>
		public static bool RunUntil(Func<bool> done, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Frame();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>A click at a screen point, seen by the next frame's OnGUI.</summary>
		public static void Click(Vector2 point)
		{
			click = point;
			Frame();
		}

		/// <summary>Calls the message on every started script that has it.</summary>
		public static void Send(string message, params object[] args)
		{
			foreach (MonoBehaviour behaviour in objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
			{
				if (behaviour && !unstarted.Contains(behaviour))
				{
					Call(behaviour, message, args);
				}
			}
		}

		public static void Destroy(GameObject gameObject)
		{
			gameObject.transform.parent = null;
			foreach (GameObject o in gameObject.Tree().ToList())
			{
				foreach (Component component in o.components)
				{
					if (component is MonoBehaviour behaviour)
					{
						Call(behaviour, "OnDestroy");
					}
					component.destroyed = true;
				}
				o.destroyed = true;
				objects.Remove(o);
			}
		}

		/// <summary>An empty scene and a new tracker.</summary>
		public static void Reset()
		{
			objects.Clear();
			buttons.Clear();
			unstarted.Clear();
			coroutines.Clear();
			TrackerManager.Reset();
		}

		/// <summary>Runs a coroutine to its first yield at once, as the engine does.</summary>
		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (Step(routine))
			{
				coroutines.Add((owner, routine));
			}
		}

		/// <summary>A script's exception is logged and ends only that call or coroutine, as in the engine.</summary>
		private static bool Step(IEnumerator routine)
		{
			try
			{
				return routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				return false;
			}
		}

		private static void Call(MonoBehaviour behaviour, string message, params object[] args)
		{
			MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}
}
