/*
 * Mute toggle that pauses and silences the global AudioListener, driven by a click or by the M
 * key. muteLevel mirrors the state, with 1 meaning sound on and 0 meaning muted, and it selects
 * between the two textures. Awake reads AudioListener.pause, so a newly loaded scene shows the
 * current state. Hover only brightens the tint from 0.5 to white.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class splash_btn_mute : MonoBehaviour
{
	public bool isEnabled;

	public Texture btnTexture;

	public Texture btnTexture2;

	public AudioClip soundhover;

	public AudioClip beep;

	private int muteLevel;

	private float br;

	public splash_btn_mute()
	{
		isEnabled = true;
		muteLevel = 1;
		br = 0.5f;
	}

	public virtual void Awake()
	{
		if (!isEnabled)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		// AudioListener.pause is static and outlives scene loads, so the icon is synced from it
		// rather than from the default muteLevel.
		if (!AudioListener.pause)
		{
			muteLevel = 1;
			gameObject.renderer.material.mainTexture = btnTexture;
		}
		else
		{
			muteLevel = 0;
			gameObject.renderer.material.mainTexture = btnTexture2;
		}
	}

	public virtual void Start()
	{
		gameObject.renderer.material.color = new Color(br, br, br);
	}

	public virtual void OnMouseEnter()
	{
		if (soundhover != null)
		{
			audio.PlayOneShot(soundhover);
		}
		gameObject.renderer.material.color = new Color(1f, 1f, 1f);
	}

	public virtual void OnMouseExit()
	{
		gameObject.renderer.material.color = new Color(br, br, br);
	}

	public virtual void OnMouseUp()
	{
		audio.PlayOneShot(beep);
		// Pause and volume are always set together, so the two never disagree after a toggle.
		if (muteLevel == 0)
		{
			muteLevel = 1;
			AudioListener.pause = false;
			AudioListener.volume = 1f;
			gameObject.renderer.material.mainTexture = btnTexture;
		}
		else
		{
			muteLevel = 0;
			AudioListener.pause = true;
			AudioListener.volume = 0f;
			gameObject.renderer.material.mainTexture = btnTexture2;
		}
	}

	/// <summary>
	/// The M key repeats the click toggle without the beep, so keyboard and mouse share one
	/// muteLevel.
	/// </summary>
	public virtual void Update()
	{
		if (!Input.GetKeyDown(KeyCode.M))
		{
			return;
		}
		if (muteLevel == 0)
		{
			muteLevel = 1;
			AudioListener.pause = false;
			AudioListener.volume = 1f;
			gameObject.renderer.material.mainTexture = btnTexture;
		}
		else
		{
			muteLevel = 0;
			AudioListener.pause = true;
			AudioListener.volume = 0f;
			gameObject.renderer.material.mainTexture = btnTexture2;
		}
	}

	public virtual void Main()
	{
	}
}
