// Stand-in for the Unity engine's Transform, written from the callers in this repository: a hierarchy of local
// poses (position, rotation, scale) with the world pose worked out through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get; set; }
		Quaternion local = Quaternion.identity;
		// Set rotations are normalized, as the engine does with the components the scripts write; one that is zero
		// but for float noise is no rotation, and the engine refuses it with an error.
		public Quaternion localRotation
		{
			get => local;
			set
			{
				if (value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w < 1e-6f) Debug.LogError("Quaternion To Matrix conversion failed because input Quaternion is invalid");
				else local = Quaternion.Normalized(value);
			}
		}
		public Vector3 localScale { get; set; } = Vector3.one;

		// A new parent keeps the world pose.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParent(value);
				position = p;
				rotation = r;
				localScale = Divide(s, parentTransform ? parentTransform.lossyScale : Vector3.one);
			}
		}

		internal void SetParent(Transform p)
		{
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
		}

		internal Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;

		public Vector3 position
		{
			get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
			set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
		}

		public Quaternion rotation
		{
			get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
			set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Transform root => parentTransform ? parentTransform.root : this;
		public int childCount => children.Count;
		public int GetChildCount() => children.Count;
		public Transform GetChild(int index) => children[index];

		// A child by name, or a path of names separated by '/'.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
				if ((t = t.children.Find(c => c.name == part)) == null) return null;
			return t;
		}

		public Transform FindChild(string name) => Find(name);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parentTransform ? parentTransform.TransformPoint(v) : v;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = parentTransform ? parentTransform.InverseTransformPoint(p) : p;
			return Divide(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
		}

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		public void Translate(Vector3 translation) => position += TransformDirection(translation);
		public void Rotate(Vector3 eulerAngles) => localRotation = localRotation * Quaternion.Euler(eulerAngles);

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d);
		}

		static Vector3 Divide(Vector3 a, Vector3 b) =>
			new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
	}
}
