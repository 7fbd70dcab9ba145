// Stand-in for the Unity engine's player loop, written from the callers in this repository: the level's
// objects, Awake/Main/Start/FixedUpdate/Update/OnGUI in Unity's order, coroutines, the end of frame's
// Destroys and level loads; and EngineHost, the few members a host program (the start example, tests)
// builds levels and runs frames with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineHost
	{
		// The level names, by build index, that Application.LoadLevel uses.
		public static string[] Levels = new string[0];
		// Builds a level's objects once Application.LoadLevel has cleared the old ones.
		public static Action<int> LevelLoader;
		// Every script given to Application.ExternalEval.
		public static readonly List<string> ExternalEvals = new List<string>();

		public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
		// The labels and buttons drawn by the last frame's OnGUI.
		public static List<string> ScreenTexts => new List<string>(GUI.drawn);

		// An empty level at time 0 with no input, saved prefs, resources or GUI state.
		public static void Reset()
		{
			Engine.ClearLevel();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.prefs.Clear();
			Resources.assets.Clear();
			Physics.Reset();
			Screen.width = 800;
			Screen.height = 600;
			Screen.fullScreen = false;
			Application.Reset();
			Levels = new string[0];
			LevelLoader = null;
			ExternalEvals.Clear();
			GUI.Reset();
			AudioListener.Reset();
			RenderSettings.Reset();
		}

		// The object and its children become an asset: outside the level, copied by Instantiate.
		public static void MarkPrefab(GameObject go)
		{
			go.isAsset = true;
			Engine.objects.Remove(go);
			foreach (Transform child in go.transform.children) MarkPrefab(child.gameObject);
		}

		// What Resources.Load returns for the name; a GameObject becomes a prefab.
		public static void RegisterResource(string name, Object asset)
		{
			if (asset is GameObject go) MarkPrefab(go);
			Resources.assets[name] = asset;
		}

		public static void Press(KeyCode key) => Input.Set(key, true);
		public static void Release(KeyCode key) => Input.Set(key, false);
		public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
		public static void SetMouseButton(int button, bool down) => Input.SetMouse(button, down);
		// The first button of this text drawn in the next frame is clicked.
		public static void Click(string text) => GUI.Click(text);

		public static void Frame(float dt) => Engine.Frame(dt);

		public static void Run(int frames, float dt)
		{
			for (int i = 0; i < frames; i++) Engine.Frame(dt);
		}
	}

	static class Engine
	{
		// The level's objects (active or not) in the order they were made; prefabs are not here.
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
		internal static bool inFrame;
		internal static (int index, string name)? pendingLevel;

		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			inFrame = true;
			try
			{
				foreach (GameObject go in objects.ToArray())
					if (go.isActive && !go.destroyed) Awaken(go);
				StartScripts();
				Call("FixedUpdate");
				Physics.Step(Time.deltaTime);
				StartScripts();
				Call("Update");
				foreach (Coroutine c in coroutines.ToArray()) if (!c.done) c.Tick();
				coroutines.RemoveAll(c => c.done);
				GUI.BeginFrame();
				Call("OnGUI");
				Input.EndFrame();
				List<(Object obj, double at)> due = destroys.FindAll(d => d.at <= Time.now + 1e-6);
				destroys.RemoveAll(d => d.at <= Time.now + 1e-6);
				foreach ((Object obj, double at) d in due) Kill(d.obj);
			}
			finally { inFrame = false; }
			if (pendingLevel is (int index, string name))
			{
				pendingLevel = null;
				Application.Load(index, name);
			}
		}

		// Awake then the UnityScript body Main(), once per script.
		internal static void Awaken(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour m) Awaken(m);
		}

		internal static void Awaken(MonoBehaviour m)
		{
			if (m.awoken || m.destroyed) return;
			m.awoken = true;
			Call(m, "Awake");
			Call(m, "Main");
		}

		internal static void AwakenTree(GameObject go)
		{
			if (go.isActive) Awaken(go);
			foreach (Transform child in go.transform.children.ToArray()) AwakenTree(child.gameObject);
		}

		static void StartScripts()
		{
			foreach (MonoBehaviour m in Scripts())
				if (m.awoken && !m.started)
				{
					m.started = true;
					Call(m, "Start");
				}
		}

		static void Call(string method)
		{
			foreach (MonoBehaviour m in Scripts())
				if (m.started && !m.destroyed && m.enabled && m.gameObject.isActive) Call(m, method);
		}

		// Enabled scripts of active objects.
		static List<MonoBehaviour> Scripts()
		{
			List<MonoBehaviour> found = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
				if (go.isActive && !go.destroyed)
					foreach (Component c in go.components)
						if (c is MonoBehaviour m && m.enabled) found.Add(m);
			return found;
		}

		// A script's exception is logged and the frame goes on, as in the engine.
		internal static void Call(Component c, string method, params object[] args)
		{
			try { c.InvokeMessage(method, args); }
			catch (Exception e) { Debug.LogError(e); }
		}

		internal static void Destroy(Object obj, float t) => destroys.Add((obj, Time.now + t));

		static void Kill(Object obj)
		{
			if (obj is GameObject go) Kill(go);
			else if (obj is Component c && !(c is Transform))
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else if (!(obj is Component)) obj.destroyed = true;
		}

		static void Kill(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
			go.transform.SetParent(null);
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			objects.Remove(go);
		}

		internal static void ClearLevel()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			coroutines.Clear();
			destroys.Clear();
			pendingLevel = null;
			Physics.touching.Clear();
		}
	}
}
