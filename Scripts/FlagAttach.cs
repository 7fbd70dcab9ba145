using UnityEngine;

public partial class Flag
{
    public void Start()
    {
        tf = transform;
        g = (Game)FindObjectOfType(typeof(Game));
        cloth = (InteractiveCloth)GetComponent(typeof(InteractiveCloth));
        tearFactor = cloth.tearFactor;
        startTrans = dupTrans(tf);
        winTrans = dupTrans(winTransObj.transform);
    }

    // The car becomes the flag's carrier; Update keeps the flag on it.
    public void attachTo(Car car)
    {
        ownerCar = car;
        renderer.material = carriedMaterial;
    }

    // A captured flag stands at winTrans on the capturing base.
    public void attachTo(GameObject @base)
    {
        ownerCar = null;
        attachedToBase = true;
        tf.position = winTrans.position;
        tf.rotation = winTrans.rotation;
        renderer.material = defaultMaterial;
    }

    // Frees the flag from its carrier and returns it to its starting pose.
    public void drop()
    {
        ownerCar = null;
        tf.position = startTrans.position;
        tf.rotation = startTrans.rotation;
        renderer.material = defaultMaterial;
    }
}
