using System;
using UnityEngine;

[Serializable]
public class Preload : MonoBehaviour
{
	public TextMesh progText;

	public bool readyToRun;

	public virtual void Update()
	{
		// Load progress of the first track level, shown by the New Game button.
		progText.text = "Loading " + (int)(Application.GetStreamProgressForLevel(Game.offsetLevelNum) * 100f) + "%";
		if (Application.CanStreamedLevelBeLoaded(Game.offsetLevelNum))
		{
			readyToRun = true;
		}
	}

	public virtual void Main()
	{
	}
}
