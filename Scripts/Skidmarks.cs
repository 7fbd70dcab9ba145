using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

/// <summary>
/// Skid mark strips drawn as one mesh. Sections are kept in a ring of maxMarks; an index handed
/// out by AddSkidMark counts every section ever added, and its slot is index % maxMarks. The
/// child ParticleEmitter is the skid smoke, which the car emits.
/// </summary>
[Serializable]
public class Skidmarks : MonoBehaviour
{
    public int maxMarks = 1024;
    public float markWidth = 0.275f;
    public float groundOffset = 0.02f;
    public float minDistance = 0.1f;
    private markSection[] sections;
    private int numMarks;
    private bool updated;
    private Mesh mesh;
    public virtual void Awake()
    {
        sections = new markSection[maxMarks];
        for (int i = 0; i < maxMarks; i++)
            sections[i] = new markSection();
        mesh = new Mesh();
        ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh = mesh;
    }

    /// <summary>
    /// Adds a section at pos, joined to section lastIndex of the same strip (-1 starts a new
    /// strip), and returns the new section's index.
    /// </summary>
    public virtual int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
    {
        // A section already overwritten in the ring can't be joined.
        if (lastIndex < numMarks - maxMarks + 1)
            lastIndex = -1;
        markSection cur = sections[numMarks % maxMarks];
        cur.pos = pos + normal * groundOffset;
        cur.normal = normal;
        cur.intensity = Mathf.Clamp01(intensity);
        cur.lastIndex = lastIndex;
        if (lastIndex != -1)
        {
            markSection last = sections[lastIndex % maxMarks];
            Vector3 side = Vector3.Cross(cur.pos - last.pos, normal).normalized;
            cur.posl = cur.pos + side * markWidth * 0.5f;
            cur.posr = cur.pos - side * markWidth * 0.5f;
            cur.tangent = new Vector4(side.x, side.y, side.z, 1);
            // The strip's first section gets its edges from the first step.
            if (last.lastIndex == -1)
            {
                last.posl = last.pos + side * markWidth * 0.5f;
                last.posr = last.pos - side * markWidth * 0.5f;
                last.tangent = cur.tangent;
            }
        }
        numMarks++;
        updated = true;
        return numMarks - 1;
    }

    // Rebuilds the mesh with one quad between each section and the one before it in its strip.
    public virtual void Update()
    {
        if (!updated)
            return;
        updated = false;
        int count = Mathf.Min(numMarks, maxMarks);
        int quads = 0;
        for (int i = 0; i < count; i++)
            if (sections[i].lastIndex != -1 && sections[i].lastIndex >= numMarks - maxMarks)
                quads++;
        Vector3[] vertices = new Vector3[quads * 4];
        Vector3[] normals = new Vector3[quads * 4];
        Vector4[] tangents = new Vector4[quads * 4];
        Color[] colors = new Color[quads * 4];
        Vector2[] uvs = new Vector2[quads * 4];
        int[] triangles = new int[quads * 6];
        int q = 0;
        for (int i = 0; i < count; i++)
        {
            markSection cur = sections[i];
            if (cur.lastIndex == -1 || cur.lastIndex < numMarks - maxMarks)
                continue;
            markSection last = sections[cur.lastIndex % maxMarks];
            int v = q * 4;
            vertices[v] = last.posl;
            vertices[v + 1] = last.posr;
            vertices[v + 2] = cur.posl;
            vertices[v + 3] = cur.posr;
            normals[v] = last.normal;
            normals[v + 1] = last.normal;
            normals[v + 2] = cur.normal;
            normals[v + 3] = cur.normal;
            tangents[v] = last.tangent;
            tangents[v + 1] = last.tangent;
            tangents[v + 2] = cur.tangent;
            tangents[v + 3] = cur.tangent;
            colors[v] = new Color(0, 0, 0, last.intensity);
            colors[v + 1] = new Color(0, 0, 0, last.intensity);
            colors[v + 2] = new Color(0, 0, 0, cur.intensity);
            colors[v + 3] = new Color(0, 0, 0, cur.intensity);
            uvs[v] = new Vector2(0, 0);
            uvs[v + 1] = new Vector2(1, 0);
            uvs[v + 2] = new Vector2(0, 1);
            uvs[v + 3] = new Vector2(1, 1);
            triangles[q * 6] = v;
            triangles[q * 6 + 1] = v + 2;
            triangles[q * 6 + 2] = v + 1;
            triangles[q * 6 + 3] = v + 2;
            triangles[q * 6 + 4] = v + 3;
            triangles[q * 6 + 5] = v + 1;
            q++;
        }
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.triangles = triangles;
        mesh.colors = colors;
        mesh.uv = uvs;
        mesh.RecalculateBounds();
    }

    public virtual void Main()
    {
    }
}
