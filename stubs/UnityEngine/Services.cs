// Stand-in for the Unity engine's Time, Input, KeyCode, Screen, Application, Resources, PlayerPrefs and Debug,
// written from the callers in this repository. Time and input come from the host's frames (EngineHost).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static double now, real;

		public static float time => (float)now;
		public static float deltaTime { get; private set; }
		public static float timeScale = 1;
		public static float realtimeSinceStartup => (float)real;
		public static int frameCount { get; private set; }

		// A host frame of dt advances game time by dt x timeScale.
		internal static void Advance(float dt)
		{
			frameCount++;
			deltaTime = dt * timeScale;
			now += deltaTime;
			real += dt;
		}

		internal static void Reset()
		{
			now = real = 0;
			deltaTime = 0;
			timeScale = 1;
			frameCount = 0;
		}
	}

	public enum KeyCode
	{
		Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		RightShift = 303, LeftShift = 304
	}

	// Keys pressed or released by the host count as down or up for the next frame only.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly HashSet<int> buttons = new HashSet<int>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(string name) => GetKey(Key(name));
		public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
		public static bool GetKeyUp(string name) => GetKeyUp(Key(name));
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
		public static bool GetMouseButton(int button) => buttons.Contains(button);

		// Key names as the engine spells them: "p", "left shift", "escape".
		static KeyCode Key(string name) =>
			Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : throw new ArgumentException("Input Key named: " + name + " is unknown");

		internal static void Set(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key)) down.Add(key);
			if (!pressed && held.Remove(key)) up.Add(key);
		}

		internal static void SetMouse(int button, bool pressed)
		{
			if (pressed) buttons.Add(button); else buttons.Remove(button);
		}

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
		}

		internal static void Reset()
		{
			held.Clear();
			EndFrame();
			buttons.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public static class Screen
	{
		public static int width = 800, height = 600;
		public static bool fullScreen;
	}

	public static class Application
	{
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; } = "";

		public static void LoadLevel(int index) =>
			Request(index, index >= 0 && index < EngineHost.Levels.Length ? EngineHost.Levels[index] : "");

		public static void LoadLevel(string name) => Request(Array.IndexOf(EngineHost.Levels, name), name);

		// Asked for during a frame, the level loads when the frame ends.
		static void Request(int index, string name)
		{
			if (Engine.inFrame) Engine.pendingLevel = (index, name);
			else Load(index, name);
		}

		internal static void Load(int index, string name)
		{
			loadedLevel = index;
			loadedLevelName = name;
			Engine.ClearLevel();
			EngineHost.LevelLoader?.Invoke(index);
		}

		internal static void Reset()
		{
			loadedLevel = 0;
			loadedLevelName = "";
		}

		// There is no page around the game: the script is printed and kept for the host.
		public static void ExternalEval(string script)
		{
			Console.Out.WriteLine("ExternalEval: " + script);
			EngineHost.ExternalEvals.Add(script);
		}

		// Every level is already here.
		public static float GetStreamProgressForLevel(int levelIndex) => 1;
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => true;
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;
	}

	// Kept in memory for the process.
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static int GetInt(string key) => prefs.TryGetValue(key, out object v) && v is int i ? i : 0;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static string GetString(string key) => prefs.TryGetValue(key, out object v) && v is string s ? s : "";
		public static void SetString(string key, string value) => prefs[key] = value;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
		public static void LogWarning(object message) => Log(message);
		public static void LogError(object message) => Log(message);
	}
}
