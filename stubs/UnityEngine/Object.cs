// Stand-in for the Unity engine's Object, written from the callers in this repository: names, null checks that
// see destroyed objects as null, Destroy at the end of the frame, Instantiate (clones a hierarchy with its
// components' fields, references inside the clone remapped) and FindObject(s)OfType over the level.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int count;
		internal int id = ++count;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get => objectName; set => objectName = value; }

		public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool x = a, y = b;
			return x || y ? ReferenceEquals(a, b) : true;
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public override string ToString() => this ? name + " (" + GetType().FullName + ")" : "null";

		public static void Destroy(Object obj) => Destroy(obj, 0);

		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null) Engine.Destroy(obj, t);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// The array's element type is the asked type, so it casts to T[].
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects)
			{
				if (!go.active || go.destroyed) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		// A GameObject or component clones the object's hierarchy; any other asset is copied as it is.
		static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.id = ++count;
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject root = CopyTree(src, null, map);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = position ?? src.transform.position;
			root.transform.localRotation = position.HasValue ? rotation : src.transform.rotation;
			foreach (KeyValuePair<object, object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, map);
			if (Engine.inFrame) Engine.AwakenTree(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name) { tag = src.tag, layer = src.layer, isActive = src.isActive };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParent(parent);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
				if (!(c is Transform))
					map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in src.transform.children)
				CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		// Every instance field of the component's classes, skipping the engine's own bookkeeping.
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(dst, Remap(f.GetValue(src), map));
			}
		}

		// References into the cloned hierarchy point at the copies; arrays and lists are copied.
		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (v is Array a)
			{
				Array b = (Array)a.Clone();
				if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++) b.SetValue(Remap(a.GetValue(i), map), i);
				return b;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) copy.Add(Remap(e, map));
				return copy;
			}
			return v;
		}
	}
}
