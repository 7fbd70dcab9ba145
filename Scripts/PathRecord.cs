/*
 * Records the path of the object it is attached to as Point entries of the kind Paths stores. Each
 * frame, Update adds a Point once the object is more than SepDist from the last recorded one and
 * drops a sphere marker there. Releasing P logs every recorded point as a Push line of source
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class PathRecord : MonoBehaviour
{
    private Transform Obj;
    /// <summary>
    /// Spacing in world units: a point is added only after the object moves more than 12 units.
    /// </summary>
    private int SepDist = 12;
    public System.Collections.Generic.List<Point> points = new System.Collections.Generic.List<Point>();
    private Point prevPoint;
    public virtual void Start()
    {
        Obj = transform;
        // Seeds the comparison point without adding it, so the start position is never in the
        // list.
        prevPoint = new Point(Obj.transform.position, Obj.transform.rotation);
    }

    public virtual void Update()
    {
        float dist = (Obj.transform.position - prevPoint.position).magnitude;
        GameObject primitive;
        if (dist > SepDist)
        {
            points.Add(new Point(Obj.transform.position, Obj.transform.rotation));
            prevPoint = new Point(Obj.transform.position, Obj.transform.rotation);
            primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // The marker's collider is disabled so the sphere takes no part in collisions.
            primitive.collider.enabled = false;
            primitive.transform.position = Obj.transform.position;
        }

        if (Input.GetKeyUp("p"))
        {
            string s = System.String.Empty;
            {
                IEnumerator iterator = UnityRuntimeServices.GetEnumerator(points);
                while (iterator.MoveNext())
                {
                    Point p = (Point)iterator.Current;
                    // Each line embeds the Vector3 and Quaternion text forms after the words
                    // Vector3 and Quaternion.
                    s = RuntimeServices.op_Addition(s, RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("points.Push(new Point( Vector3", p.position), ", Quaternion"), p.rotation), "));\n"));
                    UnityRuntimeServices.Update(iterator, p);
                }
            }
            Debug.Log(s);
        }
    }

    public virtual void Main()
    {
    }
}
