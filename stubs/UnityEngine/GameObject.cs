// Stand-in for the Unity engine's GameObject, written from the callers in this repository: name, tag, layer,
// active (the object's own flag, as in Unity 3), its components, SendMessage and the level-wide finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere }

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isActive = true, isAsset;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = (Transform)Attach(new Transform());
			Engine.objects.Add(this);
		}

		public Transform transform { get; }
		public GameObject gameObject => this;

		// Turning an object on during a frame wakes its scripts at once.
		public bool active
		{
			get => isActive;
			set
			{
				isActive = value;
				if (value && Engine.inFrame && !isAsset && !destroyed) Engine.Awaken(this);
			}
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		// Components named by [RequireComponent] are added first when missing.
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			if (Engine.inFrame && isActive && !isAsset && c is MonoBehaviour m) Engine.Awaken(m);
			return c;
		}

		public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
		public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;
		public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);
		public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();

		public Renderer renderer => (Renderer)GetComponent(typeof(Renderer));
		public Collider collider => (Collider)GetComponent(typeof(Collider));
		public AudioSource audio => (AudioSource)GetComponent(typeof(AudioSource));
		public Rigidbody rigidbody => (Rigidbody)GetComponent(typeof(Rigidbody));
		public Light light => (Light)GetComponent(typeof(Light));
		public ParticleEmitter particleEmitter => (ParticleEmitter)GetComponent(typeof(ParticleEmitter));

		public void SendMessage(string methodName) => Send(methodName, new object[0]);
		public void SendMessage(string methodName, object value) => Send(methodName, new[] { value });

		// Every script of an active object gets it; with none to take it, an error is logged.
		internal void Send(string methodName, object[] args)
		{
			bool found = false;
			if (isActive)
				foreach (Component c in components.ToArray())
					if (c is MonoBehaviour && !c.destroyed)
						found |= c.InvokeMessage(methodName, args);
			if (!found)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) => Engine.objects.Find(go => go.isActive && !go.destroyed && go.name == name);

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.objects.FindAll(go => go.isActive && !go.destroyed && go.tag == tag).ToArray();

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent(typeof(MeshRenderer));
			go.AddComponent(typeof(SphereCollider));
			return go;
		}
	}
}
