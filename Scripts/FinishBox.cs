/*
 * Shows the finish with four particle objects and a sound: Start finds the Game and hides the
 * objects, and finish plays the sound and shows them.
 */
using UnityEngine;

public class FinishBox : MonoBehaviour
{
    Game g;
    public AudioClip finishSnd;
    public bool isLanded = false;
    public GameObject ps1;
    public GameObject ps2;
    public GameObject ps3;
    public GameObject ps4;

    int cTiresLanded = 0;

    public void Start()
    {
        g = (Game)FindObjectOfType(typeof(Game));
        // Starting hidden means the effects appear only once finish runs.
        reset();
    }

    public void finish()
    {
        activate();
    }

    public void reset()
    {
        ps1.active = false;
        ps2.active = false;
        ps3.active = false;
        ps4.active = false;
    }

    public void activate()
    {
        audio.PlayOneShot(finishSnd);
        ps1.active = true;
        ps2.active = true;
        ps3.active = true;
        ps4.active = true;
    }

    public void Main()
    { }
}
