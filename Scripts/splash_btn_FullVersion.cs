/*
 * Menu button that opens an external site in the browser when clicked. On hover it plays a sound
 * and either swaps to an overlay texture or brightens its grey tint. When Game.sponsor is set,
 * that value becomes the link target. On the first scene the button then stays visible but cannot
 * be clicked, and on levels past Game.offsetLevelNum it is removed. While the Game object is in
 * race mode, hover and click are ignored.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class splash_btn_FullVersion : MonoBehaviour
{
	private string parentSiteURL;

	private Game g;

	public bool isEnabled;

	public Texture btnTexture;

	public Texture btnTextureOV;

	public string levelToLoad;

	public AudioClip soundhover;

	public AudioClip beep;

	public bool QuitButton;

	/// <summary>
	/// Resting grey level for the tint. Hover raises it to 0.9, and exit restores it.
	/// </summary>
	private float br;

	public splash_btn_FullVersion()
	{
		parentSiteURL = "portal.example";
		isEnabled = true;
		br = 0.6f;
	}

	public virtual void Awake()
	{
		// Destroy takes effect at the end of the frame, so the sponsor checks below still run.
		if (!isEnabled)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
		if (RuntimeServices.ToBool(Game.sponsor))
		{
			parentSiteURL = (string)RuntimeServices.Coerce(Game.sponsor, typeof(string));
			if (Application.loadedLevel == 0)
			{
				gameObject.collider.enabled = false;
			}
			else if (Application.loadedLevel > Game.offsetLevelNum)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}

	public virtual void Start()
	{
		gameObject.renderer.material.mainTexture = btnTexture;
		g = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
		// Without an overlay texture, hover feedback comes from the tint alone, so the button
		// starts dimmed.
		if (!btnTextureOV)
		{
			gameObject.renderer.material.color = new Color(br, br, br);
		}
	}

	public virtual void OnMouseEnter()
	{
		// OnMouseExit has no race check, so the look still resets after a hover that was ignored.
		if (g != null && g.mode == "race")
		{
			return;
		}
		if (soundhover != null)
		{
			audio.PlayOneShot(soundhover);
		}
		if (btnTextureOV)
		{
			gameObject.renderer.material.mainTexture = btnTextureOV;
			return;
		}
		gameObject.renderer.material.color = new Color(0.9f, 0.9f, 0.9f);
	}

	public virtual void OnMouseExit()
	{
		gameObject.renderer.material.mainTexture = btnTexture;
		gameObject.renderer.material.color = new Color(br, br, br);
	}

	public virtual void OnMouseUp()
	{
		if (g != null && g.mode == "race")
		{
			return;
		}
		audio.PlayOneShot(beep);
		gameObject.renderer.material.mainTexture = btnTexture;
		// One specific sponsor value opens the link in a new tab. Any other opens it in the top
		// window, replacing the game page.
		if (RuntimeServices.EqualityOperator(Game.sponsor, "agame.com"))
		{
			Application.ExternalEval("window.open('http://" + EscapeForScript(parentSiteURL) + "', '_blank');");
		}
		else
		{
			Application.ExternalEval("window.open('http://" + EscapeForScript(parentSiteURL) + "', '_top');");
		}
	}

	/// <summary>
	/// Backslashes are escaped before quotes, so the backslashes added for quotes are not doubled.
	/// For example, a'b becomes a\'b, which stays inside the single-quoted JavaScript string. Null
	/// is returned unchanged.
	/// </summary>
	private static string EscapeForScript(string text)
	{
		if (text == null)
		{
			return text;
		}
		return text.Replace("\\", "\\\\").Replace("'", "\\'");
	}

	public virtual void Main()
	{
	}
}
