using UnityEngine;

public partial class Gun {

	// Stops firing and panning and clears the pan offset.
	public virtual void reset () {
		isFiring = false;
		isPanning = false;
		mousePos = Vector3.zero;
		prevMouseLoc = new Vector2(0,0);
	}

	// The player's gun fires while the left mouse button is held and pans while the right one is
	// held, in race or battle mode, while the car is alive. AI guns set isFiring in FixedUpdate.
	public virtual void Update () {
		if (car == null || g == null || !car.isPlayer) return;
		bool live = car.isActive && (g.mode == "race" || g.mode == "battle");
		bool pan = live && Input.GetMouseButton(1);
		// Before panning, mousePos holds the screen mouse position, so a new pan starts from a
		// cleared offset.
		if (pan && !isPanning) reset();
		isPanning = pan;
		isFiring = live && Input.GetMouseButton(0);
	}
}
