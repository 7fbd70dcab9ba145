/*
 * Holds hard-coded waypoint lists for each track. Point pairs a position with a rotation. The
 * Paths constructor pushes Point objects for the given track number and sets pFinishLinePathNum to
 * how many it added. Only track 1 has data: 23 points running toward decreasing z at a constant
 * height, each with the rotation (0,1,0,0), which is a 180 degree turn about y. Any other number
 * leaves the list empty and the count at 0.
 */
using System;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class Point
{
    public Vector3 position;
    public Quaternion rotation;
    public Point(Vector3 _pos, Quaternion _rot)
    {
        position = _pos;
        rotation = _rot;
    }
}

[Serializable]
public class Paths
{
    /// <summary>
    /// Untyped UnityScript array; its entries are Point objects and must be cast when read.
    /// </summary>
    public UnityScript.Lang.Array points = new UnityScript.Lang.Array();
    /// <summary>
    /// Equals the number of waypoints, so it is one past the last valid index.
    /// </summary>
    public int pFinishLinePathNum;
    private Game g;
    public Paths(int trackNum)
    {
        g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
        // Logs the requested track number to the console.
        Builtins.print(RuntimeServices.op_Addition("Paths.trackNum=", trackNum));
        switch (trackNum)
        {
            case 1:
                {
                    points.Push(new Point(new Vector3(-434.3f, 253.6f, 1457.1f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-434.9f, 253.6f, 1444.9f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-435.5f, 253.6f, 1432.8f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-436, 253.6f, 1420.6f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-436.7f, 253.6f, 1407.6f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-437.3f, 253.6f, 1394.4f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-437.9f, 253.6f, 1381.6f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-438.4f, 253.6f, 1369.5f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-439, 253.6f, 1357), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-439.6f, 253.6f, 1344.1f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-440.2f, 253.6f, 1330.9f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-440.9f, 253.6f, 1317.5f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-441.4f, 253.6f, 1305.3f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-442, 253.6f, 1293.1f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-442.6f, 253.6f, 1280.7f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-443.2f, 253.6f, 1268.2f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-443.7f, 253.6f, 1256.1f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-444.3f, 253.6f, 1243.3f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-444.9f, 253.6f, 1231.1f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-445.5f, 253.6f, 1218.8f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-446.1f, 253.6f, 1206.8f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-446.6f, 253.6f, 1194.7f), new Quaternion(0, 1, 0, 0)));
                    points.Push(new Point(new Vector3(-447.2f, 253.6f, 1182.6f), new Quaternion(0, 1, 0, 0)));
                    break;
                }
            // Tracks 2 to 4 and every other number leave the list empty.
            case 2:
            case 3:
            case 4:
            default:
                {
                    break;
                }
        }

        // 23 for track 1, 0 otherwise.
        pFinishLinePathNum = points.length;
    }

    public virtual void Main()
    {
    }
}
