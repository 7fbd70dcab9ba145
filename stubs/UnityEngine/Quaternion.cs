// Stand-in for the Unity engine's Quaternion, written from the callers in this repository.
// Euler angles are in degrees and applied in the engine's order: z, then x, then y.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		// Rotates v: v + w*t + q x t, with t = 2 (q x v).
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float h = angle * Mathf.Deg2Rad * 0.5f;
			Vector3 a = axis.normalized * (float)Math.Sin(h);
			return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(h));
		}

		public static Quaternion Euler(float x, float y, float z) =>
			AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

		// The old radian form.
		public static Quaternion EulerAngles(float x, float y, float z) =>
			Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);

		// Degrees, each in 0..360; read from the rotation matrix of the normalized quaternion.
		public Vector3 eulerAngles
		{
			get
			{
				Quaternion q = Normalized(this);
				double x = q.x, y = q.y, z = q.z, w = q.w;
				double m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
				double cx = Math.Sqrt(m02 * m02 + m22 * m22), ax = Math.Atan2(-m12, cx), ay, az;
				if (cx > 1e-6)
				{
					ay = Math.Atan2(m02, m22);
					az = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				}
				else
				{
					// Looking straight up or down: the z turn is folded into y.
					ay = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
					az = 0;
				}
				return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
			}
			set { this = Euler(value); }
		}

		// Rotation whose z axis is forward and whose y axis leans to up.
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized;
			if (f == Vector3.zero) return identity;
			Vector3 r = Vector3.Cross(up, f).normalized;
			if (r == Vector3.zero) r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.forward, f).normalized;
			Vector3 u = Vector3.Cross(f, r);
			float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
			float t = m00 + m11 + m22, s;
			if (t > 0)
			{
				s = (float)Math.Sqrt(t + 1) * 2;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4);
			}
			if (m00 > m11 && m00 > m22)
			{
				s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
				return new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
				return new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s);
			}
			s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
			return new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4, (m10 - m01) / s);
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		// Spherical interpolation along the shorter arc, t clamped to 0..1.
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			a = Normalized(a);
			b = Normalized(b);
			float d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (d < 0) { d = -d; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
			float wa = 1 - t, wb = t;
			if (d < 0.9995f)
			{
				double th = Math.Acos(d), sn = Math.Sin(th);
				wa = (float)(Math.Sin((1 - t) * th) / sn);
				wb = (float)(Math.Sin(t * th) / sn);
			}
			return Normalized(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
		}

		internal static Quaternion Normalized(Quaternion q)
		{
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return n < 1e-12f ? identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		// Radians to degrees in 0..360.
		static float Wrap(double rad)
		{
			float deg = (float)(rad * 180 / Math.PI) % 360;
			if (deg < 0) deg += 360;
			return deg >= 360 ? 0 : deg + 0f;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
	}
}
