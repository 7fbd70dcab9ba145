/*
 * Aims a turret mounted on a Car each physics step and launches projectiles toward the chosen aim
 * point. Start reads the scene's Game and the parent Car, then scales projectile speed and reload
 * for bullet type, enemy cars and jets. FixedUpdate picks aimPos from a mouse ray, a screen-centre
 * pan, or a lead prediction on the Game's car for enemies, then turns the gun toward it. When
 * isFiring is set and the cShootLock cooldown has run out, it spawns a projectile and restarts the
 * cooldown. showFire and queueTarget launch display rockets at a given car outside that loop.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public partial class Gun : MonoBehaviour {
	
	/// <summary>
	/// The scene Game found in Start; FixedUpdate does nothing while it is null.
	/// </summary>
	Game g; 
	public string type = "rocket";
	
	bool mouseAimEnabled;
	float speedRot = 5;
	Car car;
	float firePower = 200;
	/// <summary>
	/// Reload time in cShootLock units; cShootLock drops by 60 per second, so 30 means half a
	/// second between shots.
	/// </summary>
	float fireRate = 30;
	int aimPosLimitDownY = -10;
	/// <summary>
	/// Firing is allowed only when this reaches zero or below; enemies start it full in Start.
	/// </summary>
	float cShootLock;
	bool isPlayer;
	[HideInInspector]
	public Transform tf;
	float enemyFireAheadCoef = 0.01f;
	
	float xmove;
	float ymove;
	Vector2 prevMouseLoc = new Vector2(0,0);
	[HideInInspector]
	public bool isFiring;
	[HideInInspector]
	public bool isPanning;
	[HideInInspector]
	public Vector3 mousePos = Vector3.zero;
	[HideInInspector]
	public Ray ray = new Ray();
	[HideInInspector]
	public Vector3 aimPos = Vector3.zero;

	
	// Use this for initialization
	public virtual void Start () {
			
		tf = transform;
		
		// The Gun's direct parent must carry the Car component that the rest of the code reads.
		car = transform.parent.GetComponent(typeof(Car)) as Car;
		
		g = FindObjectOfType(typeof(Game)) as Game;
		// Copied once here, so mouse aim mode is fixed for the life of this gun.
		if (g) mouseAimEnabled = g.mouseAimEnabled;
		reset();
	
		// Bullet values replace the defaults before the enemy and jet scaling below, so those
		// multipliers apply on top of them.
		if (type == "bullet") {
			firePower = 300;
			fireRate = 15;
		}
					
		if (car.isPlayer == false) {
			firePower = firePower*0.7f;
			// Example: unlockLevel 5 gives 18, so a rocket reloads in 540 units; enemyID 2 adds
			// 10, giving 550, about 9.2 seconds. From unlockLevel 10 on, the clamp holds the
			// factor at 13.
			int levelAdjust = 23-g.unlockLevel; // as unlocklevel goes up fire more quickly!
			if (levelAdjust < 13) levelAdjust = 13;
			fireRate = fireRate*levelAdjust;
			fireRate = fireRate + car.enemyID*5; // so when multiple enemies fire they are out of synch
			if (type == "bullet") fireRate = fireRate*0.8f;
			cShootLock = fireRate;
		} 
		else {
			// Tags every collider of the player's own car so the mouse aim raycasts below pass
			// over it.
			foreach (Collider c in car.transform.GetComponentsInChildren(typeof(Collider))) {
				c.tag = "ignoreAim";
			}
		}
		
		// Applied last, so an enemy jet's rocket gets 200 × 0.7 × 1.5 = 210.
		if (car.type == "jet") firePower = firePower*1.5f;
	}

	
	public virtual void queueTarget (Car target) { // only used when showing menu fire
	if (!target) {
		print("WARNING: no target:"+target);
		return;
	}
		// Finds the rocket owned by this car that is closest to target and gives it that target.
		Rocket theR = null;
		float theDist = 999999;
		foreach(Rocket r in FindObjectsOfType(typeof(Rocket)) as Rocket[]) {
			if (r.car == car) {
				float rd = Vector3.Distance(r.transform.position, target.tf.position);
				if (rd < theDist) {
					theR=r; 
					theDist=rd;
				}
			}
		}
		if (theR) theR.enemyTargetForShowOnly = target;
	}
	
	public virtual void showFire (Car target) {
		
		
		// tf is set in Start, so this returns if Start has not run yet.
		if (!tf) return;
		
		ray = new Ray (tf.position, tf.forward);
		
	 	if (target) {
	 		aimPos = target.transform.position;
	 	}
		else {
		 	aimPos = ray.GetPoint(10000);
	 	}
			
		// create rocket	
		Quaternion thisRot = Quaternion.LookRotation(aimPos-transform.position);
		// fire rocket
		Rigidbody rocket = Instantiate((Resources.Load("Rocket_motorwars") as GameObject).GetComponent(typeof(Rigidbody)), transform.position + ray.direction*car.rb.velocity.magnitude*0.1f + new Vector3(0, 0.5f, 0), thisRot) as Rigidbody;			
		
		GameObject rF = Instantiate(Resources.Load("BulletFire"), transform.position + ray.direction*4, thisRot) as GameObject;
		rF.transform.parent = transform; // this way fire moves with the gun

		// The speed points straight from the spawn point to aimPos, whichever way the gun is
		// facing.
		rocket.velocity =  (aimPos-rocket.transform.position).normalized * firePower; 
		rocket.useGravity = false;
		 
		(rocket.GetComponent(typeof(Rocket)) as Rocket).fireShow(car, target);
	}
	
	public virtual void FixedUpdate () {
		if (car == null || g == null) return;
		// The gun only aims and fires in race or battle mode.
		if (g.mode != "race" && g.mode != "battle") return;
		// input //
		ray = new Ray (tf.position, tf.forward);
		Quaternion thisRot = new Quaternion();
		
		
		if (car.isPlayer) {
			
			// mouse aim
			if (mouseAimEnabled) {
				
				RaycastHit hit = new RaycastHit();
				// Inverting layer 2 lets the raycasts hit every layer except Unity's Ignore
				// Raycast layer.
				int rayMask = 1<<2;
	 			rayMask = ~rayMask;
				if (isPanning) {
					// mousePos collects negative mouse deltas, each one applied a step after it is
					// read. The result feeds EulerAngles, which takes radians: an offset of 20
					// turns by 0.9.
					mousePos-=(Vector3)prevMouseLoc;
					prevMouseLoc = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
					
					float speed = 0.045f;
					Quaternion qTarget = Quaternion.EulerAngles(mousePos.y * speed, -mousePos.x * speed, 0);
					transform.localRotation = Quaternion.Slerp(transform.localRotation, qTarget, speedRot*3 *Time.deltaTime);
					// While panning, the aim comes from the centre of the screen, not from the
					// cursor.
					ray = Camera.main.ScreenPointToRay(new Vector2 (Screen.width*0.5f, Screen.height*0.5f));
					aimPos = ray.GetPoint(10000);
					if (Physics.Raycast(ray, out hit, Mathf.Infinity, rayMask)) {
				 		if (hit.collider.tag != "ignoreAim") aimPos = hit.point; else aimPos = ray.GetPoint(10000);
					}
					thisRot = Quaternion.LookRotation(aimPos-transform.position);
					
	 			} else {
					mousePos = Input.mousePosition;
					ray = Camera.main.ScreenPointToRay(mousePos);
					aimPos = ray.GetPoint(10000);
					if (Physics.Raycast(ray, out hit, Mathf.Infinity, rayMask)) {
				 		if (hit.collider.tag != "ignoreAim") aimPos = hit.point;
					}

				}
			} else aimPos = ray.GetPoint(10000);
		}
		
		else {	
		
			// Enemies aim automatically only outside multiplayer; otherwise a non-player gun keeps
			// its last aimPos.
			if (!Boo.Lang.Runtime.RuntimeServices.ToBool(g.multiplayerMode)) { // enemy
				
				///////////////////
				// AUTOMATED AIM // MOTORWARS
				///////////////////
				if (car.enemyIsFinished) return;
				
				// Closeness is counted in path nodes: the enemy fires only when 2 to 9 nodes from
				// the Game's car.
				int closeThreshold = Mathf.Abs(car.pCurPathNum-g.car.pCurPathNum);
				float realThreshold = Vector3.Distance(tf.position, g.car.tf.position);
				int closeThresholdLimit = 10;
				int closeThresholdMin = 1;
				if (closeThreshold > closeThresholdMin && closeThreshold < closeThresholdLimit){
					isFiring = true;
					Vector3 vv=g.car.rb.velocity;
					// Leads the target by half a second of velocity plus forward and upward
					// offsets of distance × 0.01; at distance 50, that is 0.5 forward and 1.5 up.
					if (car.type == "car") aimPos = g.car.tf.position + vv*0.5f
					 + g.car.tf.forward*realThreshold*enemyFireAheadCoef + new Vector3(0, 3, 0)*realThreshold*enemyFireAheadCoef;
					else {
						// Other vehicle types scale the forward lead by the square of distance ×
						// 0.01, so distance 50 gives 0.25, at a fixed height one unit above the
						// target.
						aimPos = g.car.tf.position + vv*0.5f + g.car.tf.forward*realThreshold*enemyFireAheadCoef*realThreshold*enemyFireAheadCoef;
						aimPos.y = g.car.tf.position.y + 1; 
					}
					
				}
				else{
					isFiring = false;
					// Outside firing range, the enemy just looks 100 units along its own forward
					// line.
					aimPos = ray.GetPoint(100);
				}
			}
		}
			
		// look at where aimed to make good rotation target
		
		if (!isPanning) {
			// A jet keeps its parent's pitch, and every gun keeps its parent's roll, so only the
			// remaining angles follow the aim.
			Quaternion targetRotation = Quaternion.LookRotation(aimPos-transform.position);
			if (car.type == "jet") {
				Vector3 jetAngles = targetRotation.eulerAngles;
				jetAngles.x = transform.parent.rotation.eulerAngles.x;
				targetRotation.eulerAngles = jetAngles;
			}
			Vector3 angles = targetRotation.eulerAngles;
			angles.z = transform.parent.rotation.eulerAngles.z;
			targetRotation.eulerAngles = angles;
			// The turn is smoothed, while thisRot takes the full target, so a shot is aligned with
			// the aim before the barrel catches up.
			transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, speedRot*Time.deltaTime);
			thisRot = targetRotation;
		}
		
		// firing gun //		
		
		if (cShootLock > 0) cShootLock -= 60 * Time.deltaTime;
		if (isFiring && cShootLock <= 0) {
			if (car.rb == null) {
				print ("WARNING: Gun parent is destroyed:"+car);
				return;
			}
			Rigidbody rocket = null;
			
			if (car.type == "jet") { // LASER
				
					// The jet prefab's name depends on Game.title; the shot spawns ahead along the
					// aim line, farther out the faster the car moves.
					rocket = Instantiate((Resources.Load("Rocket_"+Game.title) as GameObject).GetComponent(typeof(Rigidbody)), transform.position + (aimPos-transform.position).normalized*car.rb.velocity.magnitude, thisRot) as Rigidbody;

			} else {
					
			// LASER BALL
				rocket = Instantiate((Resources.Load("Rocket_motorwars") as GameObject).GetComponent(typeof(Rigidbody)), transform.position + ray.direction*car.rb.velocity.magnitude*0.1f + new Vector3(0, 0.5f, 0), thisRot) as Rigidbody;			
			}
			
			
			// SIDE FIRE
			GameObject rF = Instantiate(Resources.Load("BulletFire"), transform.position + ray.direction*4, thisRot) as GameObject;
			rF.transform.parent = transform; // this way fire moves with the gun
	
			rocket.velocity =  (aimPos-rocket.transform.position).normalized * firePower; 
			rocket.useGravity = false;
			Rocket theRocket = rocket.GetComponent(typeof(Rocket)) as Rocket;
			theRocket.StartCoroutine(theRocket.fire(car));
			// Restarts the cooldown, so the next shot waits fireRate / 60 seconds.
			cShootLock = fireRate;
			
			// In multiplayer, the player's shot is sent as a showFire message to the Game's car.
			if (Boo.Lang.Runtime.RuntimeServices.ToBool(g.multiplayerMode) && car.isPlayer) {
				ArrayList theList = new ArrayList();
				theList.Add(g.car);
				g.car.SendMessage("showFire", theList);
				g.car.timeOfLastActivity = Time.time;
			}
		}



	}
}
