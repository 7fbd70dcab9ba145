/*
 * Keeps a flag on the car that carries it: Update copies the carrier's pose each frame, and reset
 * detaches the flag from its base before dropping it.
 */
using UnityEngine;

public partial class Flag : MonoBehaviour
{
    Game g;

    Transform tf;
    Transform startTrans;
    public GameObject winTransObj;
    Transform winTrans;

    [HideInInspector]
    public Car ownerCar;
    [HideInInspector]
    public bool attachedToBase = false;

    InteractiveCloth cloth;
    float tearFactor;

    public Material defaultMaterial;
    public Material carriedMaterial;

    public void Update()
    {
        if (ownerCar)
        {
            tf.position = ownerCar.tf.position;
            tf.rotation = ownerCar.tf.rotation;
            // The offset is in the car's own axes, so the flag keeps the same spot on the car
            // whatever its heading.
            tf.Translate(new Vector3(-0.2407185f, 1.113588f, 1.941305f));
        }

        if (cloth.isTeared)
        {
            // A torn cloth gets its tear factor set to 0 and then back to the stored value.
            cloth.tearFactor = 0;
            cloth.tearFactor = tearFactor;
        }


    }

    public void reset()
    {
        attachedToBase = false;
        drop();
    }


    public Transform dupTrans(Transform origTF)
    {
        // The copy is a new empty object, separate from the original.
        Transform newTF = new GameObject().transform;

        newTF.position = origTF.position;
        newTF.rotation = origTF.rotation;
        newTF.localScale = origTF.localScale;

        return newTF;
    }

    public void Main()
    { }
}
