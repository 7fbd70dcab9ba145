// Stand-in for the Unity engine's Renderer, MeshRenderer, Material, Texture, Texture2D, Mesh, MeshFilter,
// Light, TextMesh, RenderSettings, ParticleEmitter and InteractiveCloth, written from the callers in this
// repository. They hold state only; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material shared;

		public Material sharedMaterial { get => shared; set => shared = value; }

		// The first read makes this renderer its own copy of the shared material, which it then uses.
		public Material material
		{
			get
			{
				if (shared == null || shared.owner != this)
					shared = new Material(shared ?? new Material()) { owner = this };
				return shared;
			}
			set => shared = value;
		}

		// The box around a unit cube at the transform, scaled and turned as the transform is.
		public Bounds bounds
		{
			get
			{
				Vector3 e = transform.lossyScale * 0.5f;
				Quaternion q = transform.rotation;
				Vector3 ax = q * new Vector3(e.x, 0, 0), ay = q * new Vector3(0, e.y, 0), az = q * new Vector3(0, 0, e.z);
				Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
					Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
				return new Bounds(transform.position, ext * 2);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		internal Renderer owner;

		public Material() { }

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			color = source.color;
			mainTexture = source.mainTexture;
		}
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		public void Clear()
		{
			vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0];
			colors = new Color[0]; uv = new Vector2[0]; triangles = new int[0];
		}

		// The box around the vertices.
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 lo = vertices[0], hi = vertices[0];
			foreach (Vector3 v in vertices)
			{
				lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
				hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public class MeshFilter : Component
	{
		Mesh sharedMesh;

		public Mesh mesh
		{
			get => sharedMesh ?? (sharedMesh = new Mesh());
			set => sharedMesh = value;
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public static class RenderSettings
	{
		public static float fogEndDistance = 300;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f);

		internal static void Reset()
		{
			fogEndDistance = 300;
			fogColor = new Color(0.5f, 0.5f, 0.5f);
		}
	}

	// Emit adds to particleCount; particles neither move nor expire.
	public class ParticleEmitter : Component
	{
		public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3, maxEnergy = 3, minEmission = 50, maxEmission = 50;
		public Vector3 localVelocity, worldVelocity;
		public int particleCount;

		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) => particleCount++;
	}

	public class InteractiveCloth : Component
	{
		public bool isTeared;
		public float tearFactor;
	}
}
