/*
 * A Car colliding with this object has its grind method called with this Grinder; triggers only
 * print the object.
 */
using UnityEngine;

public class Grinder : MonoBehaviour
{
    public float impactForce;

    public Grinder()
    {
        // Default push strength, set in the constructor.
        impactForce = 30000f;
    }

    public void Start()
    { }

    public void OnTriggerEnter(Collider col)
    {
        print(col.gameObject);
    }

    public void OnCollisionEnter(Collision col)
    {
        Car car = (Car)col.gameObject.GetComponent(typeof(Car));
        if (car)
            car.grind(this);
    }

    public void Main()
    { }
}
