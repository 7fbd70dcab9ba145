using UnityEngine;
using System.Collections;

/// <summary>
/// The race start light, found by the race managers during the countdown: the flag girl shows at
/// 6 s left, then the lamps light red, yellow and green one second apart, each with a beep, the
/// green one with its own sound.
/// </summary>
[System.Serializable
]
public class Stoplight : MonoBehaviour
{
	public GameObject flagGirl;
	public GameObject lampRed;
	public GameObject lampYellow;
	public GameObject lampGreen;
	public AudioClip snd_beep;
	public AudioClip snd_go;

	[HideInInspector
]	public bool isFlagGirlActive;
	[HideInInspector
]	public bool isActive;

	public void startFlagGirl(){
		
		isFlagGirlActive = true;
		if (flagGirl) flagGirl.active = true;
	}

	public IEnumerator startCountdown(){
		
		isActive = true;
		if (!audio) gameObject.AddComponent(typeof(AudioSource));
		
		lampRed.active = true;
		audio.PlayOneShot(snd_beep);
		yield return new WaitForSeconds(1);
		
		lampRed.active = false;
		lampYellow.active = true;
		audio.PlayOneShot(snd_beep);
		yield return new WaitForSeconds(1);
		
		lampYellow.active = false;
		lampGreen.active = true;
		audio.PlayOneShot(snd_go);
	}

	public void Main(){
	}
}
