using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

/// <summary>
/// Plain data record the car keeps for each wheel. lastSkidmark is -1 while the wheel has no open
/// skid mark.
/// </summary>
[Serializable]
public class Wheel
{
    public WheelCollider collider;
    public Transform wheelGraphic;
    public Transform tireGraphic;
    public bool driveWheel;
    public bool steerWheel;
    public int lastSkidmark = -1;
    public Vector3 lastEmitPosition = Vector3.zero;
    public float lastEmitTime;
    public Vector3 wheelVelo = Vector3.zero;
    public Vector3 groundSpeed = Vector3.zero;
}
