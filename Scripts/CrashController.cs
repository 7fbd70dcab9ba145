/*
 * Plays a crash sound whose volume grows with impact speed and with how squarely the hit lands.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class CrashController : MonoBehaviour
{
    private SoundController soundController;
    private Car car;
    public virtual void OnCollisionEnter(Collision collInfo)
    {
        if (enabled && soundController)
        {
            // Volume is 1% of impact speed, capped at 1, then scaled by 0.3 plus the head-on
            // factor. At 50 units per second on a glancing contact this gives 0.5 × 0.3 = 0.15.
            double vol = Mathf.Clamp01(collInfo.relativeVelocity.magnitude * 0.01f);
            if (collInfo.contacts.Length != 0)
                vol *= Mathf.Clamp01(0.3f + Mathf.Abs(Vector3.Dot(collInfo.relativeVelocity.normalized, collInfo.contacts[0].normal)));
            soundController.Crash(vol);
        }
    }

    public virtual void Main()
    {
        // Collisions stay silent until this finds a SoundController on the root.
        soundController = (SoundController)transform.root.GetComponent(typeof(SoundController));
        car = (Car)transform.GetComponent(typeof(Car));
    }
}
