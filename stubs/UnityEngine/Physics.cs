// Stand-in for the Unity engine's physics (Rigidbody, Collider, BoxCollider, SphereCollider, WheelCollider,
// Physics, Ray, RaycastHit, Collision and friends), written from the callers in this repository. Plain, not a
// solver: bodies are integrated once per fixed step, colliders are world-aligned boxes, a body coming down on
// a collider without a body stops sinking into it, and new overlaps send OnTriggerEnter / OnCollisionEnter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		public float mass = 1;
		public bool useGravity = true, detectCollisions = true;
		float maxAngularVelocity = 7;
		Vector3 force, torque;

		public Vector3 position { get => transform.position; set => transform.position = value; }

		public void AddForce(Vector3 f) => force += f;
		public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
		public void AddRelativeTorque(float x, float y, float z) => torque += transform.TransformDirection(new Vector3(x, y, z));
		public void SetMaxAngularVelocity(float a) => maxAngularVelocity = a;

		public Vector3 GetPointVelocity(Vector3 worldPoint) =>
			velocity + Vector3.Cross(angularVelocity, worldPoint - transform.TransformPoint(centerOfMass));

		// Forces and torques act for one step, per unit mass.
		internal void Integrate(float dt)
		{
			if (useGravity) velocity += Physics.gravity * dt;
			velocity += force * (dt / mass);
			angularVelocity += torque * (dt / mass);
			force = torque = Vector3.zero;
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			Transform t = transform;
			t.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * t.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;

		// The body on this object or the nearest one above it.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t; t = t.parent)
					if (t.gameObject.rigidbody is Rigidbody rb && rb) return rb;
				return null;
			}
		}

		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		// The world-aligned box around the turned and scaled box.
		public override Bounds bounds
		{
			get
			{
				Vector3 lo = Vector3.one * float.PositiveInfinity, hi = -lo;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
					Vector3 p = transform.TransformPoint(Vector3.Scale(corner, size));
					lo = Physics.Min(lo, p);
					hi = Physics.Max(hi, p);
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * r));
			}
		}
	}

	public struct JointSpring
	{
		public float spring, damper;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
	}

	public struct WheelHit
	{
		public Vector3 point, normal;
		public float force;
	}

	// A ray down from the wheel's centre, suspension plus radius long, onto another body's collider.
	public class WheelCollider : Collider
	{
		public float suspensionDistance = 0.3f, radius = 0.5f;
		public JointSpring suspensionSpring;
		public WheelFrictionCurve sidewaysFriction;

		public bool isGrounded => GetGroundHit(out WheelHit _);

		// The force is the spring times how far the suspension is pushed in.
		public bool GetGroundHit(out WheelHit hit)
		{
			hit = default;
			if (!enabled || !gameObject.active) return false;
			Rigidbody own = attachedRigidbody;
			float reach = suspensionDistance + radius;
			if (!Physics.Cast(transform.position, -transform.up, reach, c => (own == null || c.attachedRigidbody != own) && !Physics.Ignored(this, c), out RaycastHit h))
				return false;
			float pushedIn = suspensionDistance > 0 ? (reach - h.distance) / suspensionDistance : 1;
			hit = new WheelHit { point = h.point, normal = h.normal, force = suspensionSpring.spring * Math.Max(0, pushedIn) };
			return true;
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
	}

	// What the receiving side was hit by.
	public class Collision
	{
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public Collider collider;
		public Rigidbody rigidbody => collider.attachedRigidbody;
		// The other body's object, or the collider's when it has none.
		public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider.gameObject;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static readonly bool[,] ignoredLayers = new bool[32, 32];
		static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();
		// Collider pairs that overlapped at the last step.
		internal static HashSet<(int, int)> touching = new HashSet<(int, int)>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
			ignoredPairs.Add(Key(collider1, collider2));
		}

		// Layer masks: the default leaves out layer 2, "Ignore Raycast". Triggers are not hit, nor a collider
		// the ray starts in.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = ~4) =>
			Cast(origin, direction, distance, c => (layerMask & (1 << c.gameObject.layer)) != 0, out hitInfo);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = ~4) =>
			Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);

		internal static bool Cast(Vector3 origin, Vector3 direction, float distance, Func<Collider, bool> accept, out RaycastHit hit)
		{
			hit = default;
			bool found = false;
			float[] o = { origin.x, origin.y, origin.z };
			Vector3 dir = direction.normalized;
			float[] d = { dir.x, dir.y, dir.z };
			foreach (Collider c in Colliders())
			{
				if (c.isTrigger || !accept(c)) continue;
				Bounds b = c.bounds;
				float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
				float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
				int axis = 0;
				bool miss = false;
				for (int k = 0; k < 3 && !miss; k++)
				{
					if (Math.Abs(d[k]) < 1e-9f)
					{
						miss = o[k] < lo[k] || o[k] > hi[k];
						continue;
					}
					float t1 = (lo[k] - o[k]) / d[k], t2 = (hi[k] - o[k]) / d[k];
					if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = k; }
					exit = Math.Min(exit, Math.Max(t1, t2));
				}
				if (miss || enter > exit || enter < 0 || enter > distance || (found && enter >= hit.distance)) continue;
				float[] n = new float[3];
				n[axis] = d[axis] > 0 ? -1 : 1;
				hit = new RaycastHit { point = origin + dir * enter, normal = new Vector3(n[0], n[1], n[2]), distance = enter, collider = c };
				found = true;
			}
			return found;
		}

		internal static bool Ignored(Collider a, Collider b) =>
			ignoredLayers[a.gameObject.layer, b.gameObject.layer] || ignoredPairs.Contains(Key(a, b));

		static (int, int) Key(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

		// Enabled colliders of active objects in the level; wheels only cast rays.
		static List<Collider> Colliders()
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in Engine.objects)
				if (go.isActive && !go.destroyed)
					foreach (Component c in go.components)
						if (c is Collider col && col.enabled && !(c is WheelCollider)) found.Add(col);
			return found;
		}

		internal static void Step(float dt)
		{
			List<Collider> cols = Colliders();
			// Where the colliders were before the bodies moved: a body whose centre was on or above a box's top lands on it.
			List<Bounds> before = cols.ConvertAll(c => c.bounds);
			Rigidbody[] bodies = new Rigidbody[cols.Count];
			foreach (GameObject go in Engine.objects.ToArray())
				if (go.isActive && !go.destroyed && go.rigidbody is Rigidbody rb) rb.Integrate(dt);
			for (int i = 0; i < cols.Count; i++) bodies[i] = cols[i].attachedRigidbody;

			HashSet<(int, int)> now = new HashSet<(int, int)>();
			Dictionary<Rigidbody, float> lift = new Dictionary<Rigidbody, float>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || (object)ra == rb || ra && !ra.detectCollisions || rb && !rb.detectCollisions || Ignored(a, b))
						continue;
					Bounds ba = a.bounds, bb = b.bounds;
					if (!ba.Intersects(bb)) continue;
					if (!a.isTrigger && !b.isTrigger)
					{
						if (rb == null && before[i].center.y >= bb.max.y) Lift(lift, ra, bb.max.y - ba.min.y);
						if (ra == null && before[j].center.y >= ba.max.y) Lift(lift, rb, ba.max.y - bb.min.y);
					}
					(int, int) key = Key(a, b);
					now.Add(key);
					if (touching.Contains(key)) continue;
					if (a.isTrigger || b.isTrigger)
					{
						Deliver(a, ra, "OnTriggerEnter", b);
						Deliver(b, rb, "OnTriggerEnter", a);
					}
					else
					{
						Deliver(a, ra, "OnCollisionEnter", Hit(a, ra, b, rb));
						Deliver(b, rb, "OnCollisionEnter", Hit(b, rb, a, ra));
					}
				}
			touching = now;

			// A body resting on a collider without a body is pushed back out of it and stops falling.
			foreach (KeyValuePair<Rigidbody, float> l in lift)
			{
				l.Key.transform.position += new Vector3(0, l.Value, 0);
				if (l.Key.velocity.y < 0) l.Key.velocity.y = 0;
			}
		}

		static void Lift(Dictionary<Rigidbody, float> lift, Rigidbody body, float depth)
		{
			lift[body] = Math.Max(depth, lift.TryGetValue(body, out float d) ? d : 0);
		}

		// The message goes to the collider's object and to its body's object.
		static void Deliver(Collider c, Rigidbody body, string message, object arg)
		{
			Send(c.gameObject, message, arg);
			if (body && body.gameObject != c.gameObject) Send(body.gameObject, message, arg);
		}

		static void Send(GameObject go, string message, object arg)
		{
			if (!go.isActive) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, message, arg);
		}

		// One contact in the middle of the overlap; its normal points out of the other collider along the
		// axis of least overlap.
		static Collision Hit(Collider self, Rigidbody selfBody, Collider other, Rigidbody otherBody)
		{
			Bounds a = self.bounds, b = other.bounds;
			Vector3 lo = Max(a.min, b.min), hi = Min(a.max, b.max), size = hi - lo, away = a.center - b.center;
			Vector3 normal = size.x <= size.y && size.x <= size.z ? new Vector3(Math.Sign(away.x) >= 0 ? 1 : -1, 0, 0)
				: size.y <= size.z ? new Vector3(0, Math.Sign(away.y) >= 0 ? 1 : -1, 0) : new Vector3(0, 0, Math.Sign(away.z) >= 0 ? 1 : -1);
			return new Collision
			{
				relativeVelocity = (selfBody ? selfBody.velocity : Vector3.zero) - (otherBody ? otherBody.velocity : Vector3.zero),
				contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = normal } },
				collider = other
			};
		}

		internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

		internal static void Reset()
		{
			gravity = new Vector3(0, -9.81f, 0);
			Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
			ignoredPairs.Clear();
			touching.Clear();
		}
	}
}
