using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

/// <summary>
/// One piece of a boat's wake: it widens and fades, and is destroyed once faded.
/// </summary>
[Serializable]
public class WakeSeg : MonoBehaviour
{
    public float widenRate = 1.5f;
    public float fadeRate = 0.5f;
    private Car car;
    public virtual void setParent(Car boat)
    {
        car = boat;
    }

    public virtual void Update()
    {
        Vector3 scale = transform.localScale;
        scale.x = scale.x + (widenRate * Time.deltaTime);
        transform.localScale = scale;
        Color c = renderer.material.color;
        c.a = c.a - (fadeRate * Time.deltaTime);
        renderer.material.color = c;
        if (c.a <= 0)
            Destroy(gameObject);
    }

    public virtual void Main()
    {
    }
}
