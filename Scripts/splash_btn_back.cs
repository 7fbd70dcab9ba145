/*
 * Back button that loads the previous scene in build order when released, playing a click sound.
 * Hovering plays an optional sound and either shows an overlay texture or brightens the tint from
 * grey 0.8 to white. Clearing isEnabled in the inspector removes the button when it wakes.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class splash_btn_back : MonoBehaviour
{
	private Game g;

	public bool isEnabled;

	public Texture btnTexture;

	public Texture btnTextureOV;

	public AudioClip soundhover;

	public AudioClip beep;

	private float br;

	public splash_btn_back()
	{
		isEnabled = true;
		// Resting grey level for the tint, restored on mouse exit.
		br = 0.8f;
	}

	public virtual void Awake()
	{
		if (!isEnabled)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	public virtual void Start()
	{
		gameObject.renderer.material.mainTexture = btnTexture;
		g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
		// With no overlay texture, only the tint changes on hover, so the button starts dimmed.
		if (!btnTextureOV)
		{
			gameObject.renderer.material.color = new Color(br, br, br);
		}
	}

	public virtual void OnMouseEnter()
	{
		if (soundhover != null)
		{
			audio.PlayOneShot(soundhover);
		}
		if (btnTextureOV)
		{
			gameObject.renderer.material.mainTexture = btnTextureOV;
			return;
		}
		gameObject.renderer.material.color = new Color(1f, 1f, 1f);
	}

	public virtual void OnMouseExit()
	{
		gameObject.renderer.material.mainTexture = btnTexture;
		gameObject.renderer.material.color = new Color(br, br, br);
	}

	public virtual void OnMouseUp()
	{
		audio.PlayOneShot(beep);
		gameObject.renderer.material.mainTexture = btnTexture;
		// Navigation depends on build order: the target is whichever scene sits one index before
		// the current one.
		Application.LoadLevel(Application.loadedLevel - 1);
	}

	public virtual void Main()
	{
	}
}
