using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

/// <summary>
/// The name shown over a car, tinted in its team's colour.
/// </summary>
[Serializable]
public class Nametag : MonoBehaviour
{
    public virtual void assignTeam(string teamName)
    {
        renderer.material.color = teamName == "red" ? Color.red : Color.blue;
    }

    public virtual void Main()
    {
    }
}
