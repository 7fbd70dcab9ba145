// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour, coroutines (Coroutine, YieldInstruction,
// WaitForSeconds) and the script attributes, written from the callers in this repository.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public bool active { get => gameObject.active; set => gameObject.active = value; }

		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type);
			return all.Length > 0 ? all[0] : null;
		}

		// This object and its descendants, depth first; inactive objects' components are left out.
		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			Collect(transform, type, found);
			return found.ToArray();
		}

		static void Collect(Transform t, Type type, List<Component> found)
		{
			if (t.gameObject.active) found.AddRange(t.gameObject.GetComponents(type));
			foreach (Transform child in t.children) Collect(child, type, found);
		}

		public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);

		public Renderer renderer => gameObject.renderer;
		public Collider collider => gameObject.collider;
		public AudioSource audio => gameObject.audio;
		public Rigidbody rigidbody => gameObject.rigidbody;
		public Light light => gameObject.light;
		public ParticleEmitter particleEmitter => gameObject.particleEmitter;

		// Calls the named method of this component's script class, whatever its access, with as many parameters
		// as args (a one-argument message may also go to a method without parameters). An IEnumerator result
		// runs as a coroutine. False when there is no such method.
		internal bool InvokeMessage(string method, object[] args)
		{
			MethodInfo m = FindMethod(GetType(), method, args.Length);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] call = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) call[i] = Fit(args[i], ps[i].ParameterType);
			object result;
			try { result = m.Invoke(this, call); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
			return true;
		}

		static readonly Dictionary<(Type, string), List<MethodInfo>> methods = new Dictionary<(Type, string), List<MethodInfo>>();

		static MethodInfo FindMethod(Type type, string name, int count)
		{
			if (!methods.TryGetValue((type, name), out List<MethodInfo> list))
			{
				list = new List<MethodInfo>();
				for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name) list.Add(m);
				methods[(type, name)] = list;
			}
			MethodInfo found = list.Find(m => m.GetParameters().Length == count);
			return found ?? (count == 1 ? list.Find(m => m.GetParameters().Length == 0) : null);
		}

		static object Fit(object arg, Type type)
		{
			if (arg == null || type.IsInstanceOfType(arg) || !(arg is IConvertible) || !typeof(IConvertible).IsAssignableFrom(type)) return arg;
			return Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(this, routine);
		public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines)
				if (c.owner == this) c.done = true;
		}

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Runs at once up to its first yield, then once per frame after Update: null, a number or a bool wait a
	// frame, WaitForSeconds waits scaled game time, a Coroutine or IEnumerator waits until that one ends.
	// It ends when its script is destroyed or its object turned off.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		double waitUntil;
		Coroutine waitFor;
		int frame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			Engine.coroutines.Add(this);
			Step();
		}

		internal void Tick()
		{
			if (!owner || !owner.gameObject.active) done = true;
			else if (frame != Time.frameCount && Time.now + 1e-6 >= waitUntil && (waitFor == null || waitFor.done)) Step();
		}

		void Step()
		{
			frame = Time.frameCount;
			waitUntil = 0;
			waitFor = null;
			try
			{
				if (!routine.MoveNext()) { done = true; return; }
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogError(e);
				return;
			}
			object y = routine.Current;
			if (y is WaitForSeconds w) waitUntil = Time.now + w.seconds;
			else if (y is Coroutine c) waitFor = c;
			else if (y is IEnumerator e) waitFor = owner.StartCoroutine(e);
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
