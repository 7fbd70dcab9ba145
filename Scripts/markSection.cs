/*
 * Plain serializable record holding a position, normal, tangent, left and right positions, an
 * intensity and an index.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class markSection
{
    public Vector3 pos = Vector3.zero;
    public Vector3 normal = Vector3.zero;
    public Vector4 tangent = Vector4.zero;
    public Vector3 posl = Vector3.zero;
    public Vector3 posr = Vector3.zero;
    public float intensity;
    public int lastIndex;
}
