// Stand-in for the Unity engine's Camera, written from the callers in this repository: a perspective camera
// that draws nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;

		// The first enabled camera in the level whose object is tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera c in (Camera[])FindObjectsOfType(typeof(Camera)))
					if (c.enabled && c.tag == "MainCamera")
						return c;
				return null;
			}
		}

		// The ray from the camera through a screen point (pixels, origin bottom left); fieldOfView is
		// the vertical angle.
		public Ray ScreenPointToRay(Vector3 p)
		{
			float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * tan * aspect, (p.y / Screen.height * 2 - 1) * tan, 1);
			return new Ray(transform.position, transform.rotation * local.normalized);
		}
	}
}
