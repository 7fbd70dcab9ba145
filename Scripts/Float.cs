/*
 * Pulls a rigidbody up or down toward the surface found by a downward ray, each physics step.
 */
using UnityEngine;

public class Float : MonoBehaviour
{
    Transform tf;
    Rigidbody rb;

    public void Awake()
    {

        tf = transform;
        rb = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        int mask = 524288;
        RaycastHit hit;

        // The ray starts 10 units above and runs 20, so it finds masked surfaces within 10 units
        // either way.
        if (Physics.Raycast(tf.position + new Vector3(0, 10, 0), Vector3.down, out hit, 20, mask))
        {
            float surfY = hit.point.y;
            // Force is ten times the distance to the hit point, toward it.
            float diff = (surfY - tf.position.y) * 10;
            // A surface at 2 and a body at 1.5 give an upward force of 5.
            rb.AddForce(new Vector3(0, diff, 0));
            print(diff);
        }
    }

    public void Main()
    { }
}
