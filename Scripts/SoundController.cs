using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

/// <summary>
/// The car's crash and skid sounds. The skid sound loops from the start at volume 0.
/// </summary>
[Serializable]
public class SoundController : MonoBehaviour
{
    public AudioClip crashSound;
    public AudioClip skidSound;
    private AudioSource crashSource;
    private AudioSource skidSource;
    public virtual void Awake()
    {
        crashSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        skidSource = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
        skidSource.clip = skidSound;
        skidSource.loop = true;
        skidSource.volume = 0;
        skidSource.Play();
    }

    public virtual void Crash(double volume)
    {
        crashSource.PlayOneShot(crashSound, (float)volume);
    }

    // 0 silences the skid.
    public virtual void Skid(float amount)
    {
        skidSource.volume = amount;
    }

    public virtual void Main()
    {
    }
}
