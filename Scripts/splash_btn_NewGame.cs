/*
 * Start button for a new game. Hovering plays a sound and swaps in an overlay texture. Releasing
 * the button saves progress back to level 1 and track 1. It then slides the button's parent and a
 * loading image to the right every 0.04 s until the camera's Preload component reports ready.
 * Finally it loads the scene at Game.offsetLevelNum.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(AudioSource))]
public class splash_btn_NewGame : MonoBehaviour
{
	private GameObject loadingImg;

	public Texture btnTexture;

	public Texture btnTextureOV;

	public AudioClip soundhover;

	public AudioClip beep;

	public virtual void Awake()
	{
		// Needs a child named LoadingImg under the main camera. If it is absent, FindChild gives
		// null and reading .gameObject throws here.
		loadingImg = Camera.main.transform.FindChild("LoadingImg").gameObject;
	}

	public virtual void Start()
		=> gameObject.renderer.material.mainTexture = btnTexture;

	public virtual void OnMouseEnter()
	{
		audio.PlayOneShot(soundhover);
		gameObject.renderer.material.mainTexture = btnTextureOV;
	}

	public virtual void OnMouseExit()
		=> gameObject.renderer.material.mainTexture = btnTexture;

	/// <summary>
	/// Unity runs an IEnumerator OnMouseUp as a coroutine, so each loop pass resumes after the
	/// wait.
	/// </summary>
	public virtual IEnumerator OnMouseUp()
	{
		audio.PlayOneShot(beep);
		gameObject.renderer.material.mainTexture = btnTexture;
		PlayerPrefs.SetInt("unlockLevel", 1);
		PlayerPrefs.SetInt("trackNum", 1);
		// Each pass moves the parent 0.2 units right. The loading image also moves until its local
		// x reaches 0, after which the progress text shows and the loop waits on readyToRun. For
		// example, an image starting at x -2 arrives after 10 passes, at least 0.4 s.
		while (true)
		{
			Transform parent = gameObject.transform.parent.transform;
			Vector3 parentPos = parent.localPosition;
			parentPos.x = parentPos.x + 0.2f;
			parent.localPosition = parentPos;
			if (loadingImg.transform.localPosition.x >= 0)
			{
				((Preload)Camera.main.GetComponent(typeof(Preload))).progText.gameObject.active = true;
				if (((Preload)Camera.main.GetComponent(typeof(Preload))).readyToRun)
				{
					break;
				}
			}
			else
			{
				Vector3 loadingPos = loadingImg.transform.localPosition;
				loadingPos.x = loadingPos.x + 0.2f;
				loadingImg.transform.localPosition = loadingPos;
			}
			yield return new WaitForSeconds(0.04f);
		}
		Application.LoadLevel(Game.offsetLevelNum);
	}

	public virtual void Main()
	{
	}
}
