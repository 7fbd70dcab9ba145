using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using Boo.Lang;

/// <summary>
/// Drives one car, boat or jet, for the player or an AI, covering input, turbo, health, respawn,
/// track following, laps and flags. The type string ("car", "boat", "jet") picks the physics branch
/// in Start, FixedUpdate and Update.
/// </summary>
[System.Serializable
]
public class Car : MonoBehaviour
{
	#region variables
				
		public System.String type = "car";
	public   float wheelCount;
		public int carTypeNum = 1;
		private Game g;																								//External  vars
		public bool isPlayer;
		public string teamName = "blue";
		public string enemyTeamName = "red"; 
	[HideInInspector
]		public Flag flagAttached;
						
		public System.String nameID = "Guest";												//Identification vars
		public System.String nickname = "Unnamed";
	public   bool isNetEnemy;
		public int enemyID = 0;
		public int curXPLevel = 0;
						
	[HideInInspector
]		public bool isInFront;																//Optimization vars
	[HideInInspector
]		public float distToCam;
	[HideInInspector
]	public 	bool optimized;
	[HideInInspector
]	public 	Vector2 screenPos;
		private Transform proxyVis;
		private Transform carVis;
		private float enemySpeedCoef = .35f;
		private float enemySteerCoef = 4f;			// How twitchy do we want the control?  High is twitchy, low is fluid
		public   float enemySlowTurnsCoef = 1.2f;			// AI:  How much to slow for turns
	[HideInInspector
]		public bool enemyIsFinished;
		private float pUprightSpringCoef = 20;			// How much we want to keep the car upright
	public MeshRenderer[] colorRenderers;											//Materials to be render as either team color
    //*************************************************Private Variables********************************************************
				
		
		GameObject prevRespawnObj;											//Racing/Touch and Go vars
		float prevSuicideTime;

			public
		AudioClip snd_Splash,snd_Explode,snd_Jump,snd_Boost,snd_ThrustPowerdown;

	public	int surfaceIndex = 0;

			AudioSource snd, sndBoost;
			
	[HideInInspector
]		public float timeOfLastActivity = 0;									//Black Ops vars
	public	int pCurLap = 1;
	public	int pCurPathNum = 0;
	public	int pcPathsMetCurLap = 0;
		int pGoalPathNum = 5;
		bool pFinished = false;
	[HideInInspector
]	public	int flagsWon = 0;
	[HideInInspector
]	public	int killsWon = 0;													
	[HideInInspector
]	public	int curXP = 0;
	[HideInInspector
]	public	int curLevel = 0;
		
		public float topMph;										//Turbo Meter vars
		public GameObject turboMeter;
		public int turboMeterZ = 7;
		public float turboJuiceBurnRate = 30;
		public float turboJuiceRechargeRate = 5;
		public float turboThrottleCoef = 1.5f;
		float turboJuice = 100;
		public bool muTurboActive = false;
	
			private GameObject healthBar; 										//Health & Armor vars
			private Transform healthBarGreenTF;
	public	float health = 100;
		private int healthRegenRate = 5;
	public	float armorCoef = 1;
		int cShowHealth = 0;
	[HideInInspector
]		public 	int cHideMe = 0;
	[HideInInspector
]	public	bool  isActive = true;
		int isUnderWater = 0;
		int isOnWater = 0;
		
			public	GameObject fx_splash;												//Misc FX & SFX
			public	GameObject fx_explode;
			public	GameObject fx_spark;
			public	GameObject TurboDust;
			public	Rigidbody BlastTire;
			int cResetToTrackLock = 0;
			int cGotoCheckpoint = 0;
			
			
			//*************************************************Car/Misc MeshData********************************************************
			public
			GameObject WheelFL, WheelFR, WheelBL, WheelBR;			//Wheel MeshData
		GameObject[] Wheels = new GameObject[0];

						public 
						Light TailLightL
						, TailLightR;						//Tail Lights
						public Light[] TurboDustLights;						

			
	[HideInInspector
]		public Rigidbody rb;
	[HideInInspector
]		public Transform tf;
	[HideInInspector
]		public Gun gun;
	[HideInInspector
]		public Gun[] guns;	
      int cJumpLock = 0;

      //*************************************************************Skidding/Sliding ******************************************************
		public float wheelRadius = .4f;
		private int pTotalWheelsOnGround = 0;

				
		//---- Suspension & Physics ------------ 
				
		
		//Wheel Collider
		public float suspensionRange = .1f;
		public float suspensionDamper = 50;
		public float suspensionSpringFront = 18500;
		public float suspensionSpringRear = 9000;

		//Wheel Friction
		public int extremumSlip = 1;
		public int extremumValue = 50;
		public int asymptoteSlip = 2;
		public int asymptoteValue = 25;
		public float stiffness = .5f;

		WheelFrictionCurve wfc;

		//Speed & Turn 
		public float topSpeed = 120f;
		public float throttleCoef = 2f;
		private float maxAngVel = 1f;
		
		//Speed limiter
		public int maxAng = 45;
		private float handBrakeAngSlipCoef = 1.3f;
		public float handBrakeForwardThrottleCoef = .6f;

		public Vector3 dragMultiplier = new Vector3(2, 5, 1);

		//Car States
		public float throttle = 0;
		public float steer = 0;
		public bool handbrake = false;
		public bool pressingTurbo = false;
		public bool turboActive = false;
		

		public Transform centerOfMass;

		public Transform[] frontWheels;
		public Transform[] rearWheels;
		private Wheel[] wheels;
		
		public int numberOfGears = 5;
			
		private float pJumpForce = 30f;
		
		//Orientation
		public float airFrict = .95f;										//airborne friction
		public int maximumTurn = 15;
		public int minimumTurn = 10;
		
		public float resetTime = 5f;										//number of seconds counted until car is air-born and tilting before it resets
		private float resetTimer = 0f;

		private float[] engineForceValues;
		private float[] gearSpeeds;
		private int currentGear = 0;
		private float currentEnginePower;
	
		public float handbrakeXDragFactor = .5f;
		public float initialDragMultiplierX = 10;

		private float handbrakeTime;
		private float handbrakeTimer = 1f;

		public Skidmarks skidmarks_Snow;					//SNOW SHOULD BE DEFAULT
		public Skidmarks skidmarks_Dirt;
		public Skidmarks skidmarks_Street;
		private Skidmarks skidmarks;
		
		private ParticleEmitter skidSmoke;

		public float[] skidmarkTime;
		public int skidThresh = 20;
		public int skidmarksThresh = 15;
		
		SoundController sound;
		
		bool canSteer;
		bool canDrive;
	[HideInInspector
]		public Transform startTrans;

		int cFreezeMode = 0;
		public WakeSeg wakeSeg;
		private GameObject wakeSprayL;
		private GameObject wakeSprayR;
		private float waterY;
		float wallFrictCoef = .98f;
		float xtraGravCoef = 0;

		int cStuckframes = 0;
		int maxDistToTrack = 300;
		Vector3 prevWakeSegPos = Vector3.zero;

	public	int rocketDmg = 0;

	#endregion

	#region public methods
			
		public void setID(int num){
				
			this.enemyID = num;
			// The AI speed coefficient is 0.35 + 0.15 per ID + 0.1 per unlock level, capped at 2.
			// ID 3 at level 2 gives 1.0. g must already be set by Awake.
			this.enemySpeedCoef += (this.enemyID * .15f);
			this.enemySpeedCoef += (g.unlockLevel * .1f);		//make easier AIs faster as player progresses through game
				
			if (this.enemySpeedCoef >2){			//don't go crazy on num
				this.enemySpeedCoef = 2f;
			}
		}
		
	
		public void Awake () {

			g = (Game)GameObject.FindObjectOfType(typeof(Game));

	        //general setup
	        tf = transform;
	        rb = (Rigidbody)GetComponent(typeof(Rigidbody));

			//gun setup
			gun = (Gun)tf.FindChild("gun").GetComponent(typeof(Gun));

			//optimization prep
			proxyVis = tf.FindChild("proxyVis");
			showChildren(proxyVis, false);
			
			carVis = tf.FindChild("Body");
			showChildren(carVis, true);
			if (!carVis){
				print("WARNING:  Car needs a 'Body' !");
			}


			if (g){
				switch (g.groundType){
					
					// Any other ground type leaves skidmarks unset, so that car makes no skids.
					case "street":											//sets the skidmrks based on ground type from Game object
						skidmarks = skidmarks_Street;
						break;
					case "dirt":
						skidmarks = skidmarks_Dirt;
						break;
					case "snow":
						skidmarks = skidmarks_Snow;
						break;
				}
			}

			if (isPlayer == true){
				gameObject.tag = "Player";
			
			}else{
				gameObject.tag = "enemy";
			}
		
	
			if (isPlayer == true){											//Turbo Meter Mesh setup
				if ((turboMeter == null)  &&  (Camera.main.transform.FindChild("speedometer") != null) ){
						turboMeter = Camera.main.transform.FindChild("speedometer").transform.FindChild("Turbometer").transform.FindChild("TurbometerBubbles").gameObject;
				}


			// Only the player gets this, so the player regenerates 7 health per second and AIs 5.
			healthRegenRate +=2;

			// Physics.gravity is global, so a player boat changes gravity for every rigidbody in
			// the scene.
			if (type == "boat") {
				var gravS = Physics.gravity;
				gravS.y = -45;
				Physics.gravity = gravS;
			}
			}

			if (tf.FindChild("wakeSprayL") != null){						//BOAT wake spray emitters
				
				wakeSprayL = tf.FindChild("wakeSprayL").gameObject;
				wakeSprayR = tf.FindChild("wakeSprayR").gameObject;
				
			}
				
						//IN BLACKOPS AI vs AI, STOP ROAD CHASE WHEN IN AIR:
			if (isPlayer == false){
				xtraGravCoef = 2;
			}
				
			if (tf.FindChild("HealthBar") != null){					//grab HealthBar object
				healthBar = tf.FindChild("HealthBar").gameObject;
	            healthBarGreenTF = healthBar.transform.FindChild("HealthGreen");
			}
		}
		
		// Use this for initialization
		public void Start () {
			
	        snd = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
	        sndBoost = (AudioSource)gameObject.AddComponent(typeof(AudioSource));

			if (g && g.water) {					//grab the Global-Z water level for respawning
				
				waterY = g.water.transform.position.y;
			}
			
			if (type == "boat") waterY += .4f;			//compensate for water height



			// Wheels holds the visual wheels used for explosion tires. It stays empty until here.
			Wheels = new GameObject[]{WheelFL, WheelFR, WheelBL, WheelBR};


			if (TurboDust != null)
				showChildren(TurboDust, false);

			//set up car headlights:

		switch (Application.loadedLevelName){
			// Headlights come on only in the "Halloween" level. Both child lights must exist.
			case "Halloween":
				tf.FindChild("HeadlightL").light.enabled = true;
				tf.FindChild("HeadlightR").light.enabled = true;
			break;
			default:
				tf.FindChild("HeadlightL").light.enabled = false;
				tf.FindChild("HeadlightR").light.enabled = false;
			break;	
		}
			
			//activate wheel colliders, if this type of vehicle has them
			switch (type){
				
			case "car":
				SetupWheelColliders ();							//for cars only
				SetUpSkidmarks ();
			break;
				
			case "jet":
				SetupWheelColliders ();	
				SetUpSkidmarks ();
				break;
				
			case "boat":
				wheels = new Wheel[0];
				skidmarks = null;
				this.throttleCoef *= ( 0.9f + (g.unlockLevel * .05f));		//make easier AIs faster as player progresses through game
				
				GameObject[] waters = GameObject.FindGameObjectsWithTag("water");
				
				for (int i = 0, l = waters.Length; i < l; i++){
					// The proxy collider ignores water-tagged colliders, so boats float on the
					// scripted forces, not on collision.
					Physics.IgnoreCollision(this.transform.FindChild("proxy").collider, waters[i].collider);
				}
				
				break;
				
			default:
				skidmarks = null;
				break;
			}

			SetupCenterOfMass ();
			// This conversion has to come before SetupGears, which reads topSpeed in m/s.
			topSpeed = Convert_Miles_Per_Hour_To_Meters_Per_Second (topSpeed);
			SetupGears ();
			initialDragMultiplierX = dragMultiplier.x;
			
		
			if (g){
				// Outside multiplayer or with dbNetOff, the start pose is saved for tracks without
				// paths.
				if (!RuntimeServices.ToBool(g.multiplayerMode) || Game.dbNetOff) {
					
					startTrans = dupTrans(tf);		//igrone people respawning to start in MP
				}
			}

			//set max angles for rotations & frictions
			if (type == "car"){
				rb.SetMaxAngularVelocity(maxAngVel);
			}
			
		
		if (healthBar != null)										//start invisible
		showChildren(healthBar, false);
		
		if (TailLightL != null){
			TailLightL.enabled = false;
			TailLightR.enabled = false;		
		}	
		
		if (isPlayer && Application.loadedLevelName != "Garage" ){
		moveCamToCar();
		}
	}
	
		
	public Transform dupTrans (Transform origTF){

	Transform newTrans = new GameObject().transform;
		
			newTrans.position = origTF.position;
			newTrans.rotation = origTF.rotation;

		return newTrans;
	}
		

			
		//Set Car Mesh Visibility
	public void showChildren(GameObject obj, bool @bool){
	for (var i = 0; i <obj.transform.GetChildCount(); i++){				//check for children of object

		Transform child= obj.transform.GetChild(i);
		
		if (child.renderer) child.renderer.enabled = @bool;					//set visibility
	
		for (var j = 0; j< child.transform.GetChildCount(); j++){				//check for children of children

			Transform child1 = child.transform.GetChild(j);

			if (child1.renderer) child1.renderer.enabled = @bool;

		}
	}

}
	
	public void showChildren(Transform obj, bool @bool){
	
	if (obj == null) return;
	if (obj.renderer) obj.renderer.enabled = @bool;							//set visibility

	for (var i = 0; i < obj.transform.GetChildCount(); i++){				//check for children of object

		Transform child = obj.transform.GetChild(i);
		
		if (child.renderer) child.renderer.enabled = @bool;					//set visibility
		
		for (var j = 0; j < child.transform.GetChildCount(); j++){				//check for children of children
				
			Transform child1 = child.transform.GetChild(j);
				
				if (child1.renderer) child1.renderer.enabled = @bool;
				
			}
		}
	}
	
	public void SetupWheelColliders(){
		
		SetupWheelFrictionCurve();				//sets the wfc based on the input variables
		
		int count = 0;
		
		foreach (Transform w in frontWheels){	//run through the Front wheels of the car			
			// wheels must already hold frontWheels.Length + rearWheels.Length slots, as sized in
			// Main.
			wheels[count] = SetupWheel(w, true);
			count++;
		}
		
		foreach (Transform w in rearWheels){	//run through the Rear wheels of the car			
			wheels[count] = SetupWheel(w, false);
			count++;
		}

	}

	public void assignTeam(string newTeamName){		
		teamName = newTeamName;							//makes those traveling TOWARDS the flag the enemy
			
		if (teamName == "blue"){
			// Any team other than "blue" gets "blue" as its enemy.
			enemyTeamName = "red";
		}else{
			enemyTeamName = "blue";
		}
		
		foreach (MeshRenderer r in colorRenderers){
			// The material is loaded by name, for example car type 1 on red becomes "car1red".
			r.material = (Material)Resources.Load("car" + carTypeNum + newTeamName);
		}
		
		((Nametag)transform.Find("Nametag").GetComponent(typeof(Nametag))).assignTeam(teamName);		//team colors over name
		
		initPos();		//move car to new place, after switching teams for basing
		
	}
	
	public void initPos(){
		
		GameObject empty = new GameObject();
		Transform newTrans = empty.transform;		//create a new Empty Gameobject to place
		
		if (RuntimeServices.EqualityOperator(g.multiplayerMode, "arena")){				//using 'arena' as a way of knowing we are in base building/Black Ops mode
			
			// Arena mode needs a "spawnPos_" object for the team.
			newTrans = GameObject.Find("spawnPos_" + teamName).transform;
			
		}else if (GameObject.Find("dbcarpos") != null){
			//replaces the race car start finish with car debug
			//named dbcarpos only once in the scene.
			
			newTrans.position = GameObject.Find("dbcarpos").transform.position;
			newTrans.rotation = GameObject.Find("dbcarpos").transform.rotation;
	
		}else{
			
			Point firstP = (Game.paths.points[0] as Point);			//puts car down where the first checkpoint is located
			newTrans.position = firstP.position;
			newTrans.rotation = firstP.rotation;
			
		}
		
		if (newTrans != null){
			
			transform.position = newTrans.position;
			transform.rotation = newTrans.rotation;
			
			Destroy(empty);
			if (startTrans) Destroy(startTrans.gameObject);
			startTrans = dupTrans(tf);
			
			if (isPlayer == false){
				// AIs start 999 units up and fall into place. The player is snapped to the track.
				var pos = tf.position;
				pos.y = pos.y + 999;
				tf.position = pos;
			}else{
				
				resetToTrack();
				
			}
		}
	}


	
		public void SetupWheelFrictionCurve(){
		
		wfc = new WheelFrictionCurve();
		wfc.extremumSlip = extremumSlip;
		wfc.extremumValue = extremumValue;
		wfc.asymptoteSlip = asymptoteSlip;
		wfc.asymptoteValue = asymptoteValue;
		wfc.stiffness = stiffness;
	}
	


	public Wheel SetupWheel(Transform wheelTransform, bool isFrontWheel){
		
		GameObject wheelObj = new GameObject(wheelTransform.name + " Collider"); 		//on the car, create a new gameObject
		wheelObj.transform.position = wheelTransform.position;
		wheelObj.transform.parent = this.rb.transform;
		wheelObj.transform.rotation = wheelTransform.rotation;
			
		WheelCollider col = wheelObj.AddComponent(typeof(WheelCollider)) as WheelCollider;	//create a Wheelcollider
			
			//SpringsDampers
			col.suspensionDistance = suspensionRange;
			JointSpring js = col.suspensionSpring;
		
			if (isFrontWheel) {
				js.spring = suspensionSpringFront;
			}else{
				js.spring = suspensionSpringRear;
			}

			js.damper = suspensionDamper;
			
			col.suspensionSpring = js;
		
			Wheel wheel = new Wheel();	//create a new instance of the Wheel Class, that holds more properites
			wheel.collider = col;
			
			col.sidewaysFriction = wfc;
			wheel.wheelGraphic = wheelTransform;
			
			
			// Index 0 of the returned list is the wheel transform itself, so index 1 is the first
			// child, which is taken as the tire.
			if (wheelTransform.GetComponentsInChildren(typeof(Transform)).Length > 1){					//multi-part wheel, FIRST part is the tire
				wheel.tireGraphic = wheelTransform.GetComponentsInChildren(typeof(Transform))[1].transform;
			}

			if ((type != "car") && (wheel.tireGraphic != null)){	//hide tire graphic for non-cars
				wheel.tireGraphic.renderer.enabled = false;
			}
		
		
		
			// The collider radius comes from the tire graphic's height, so every wheel needs a
			// tire graphic with a renderer.
			wheel.collider.radius = wheel.tireGraphic.renderer.bounds.size.y * .5f;			//tire size
		
		
			if (isFrontWheel) {						//create a 'steerColumn' object that holds the wheel graphic
				
				wheel.steerWheel = true;
				
				wheelObj = new GameObject(wheelTransform.name + " Steer Column");
				wheelObj.transform.position = wheelTransform.position;
				wheelObj.transform.rotation = wheelTransform.rotation;
				wheelObj.transform.parent = this.transform;
				wheelTransform.parent = wheelObj.transform;
				
			}else{
				wheel.driveWheel = true;
			}
		
		return wheel;		//return the wheelstruct
	}
	
	public void SetupCenterOfMass(){
		if (centerOfMass != null)
			rb.centerOfMass = centerOfMass.localPosition;
	}

		/// <summary>
		/// This runs after topSpeed is converted to m/s. With 120 mph (53.64 m/s) and 5 gears, each
		/// gear adds a quarter of the remaining speed: 13.41, 23.47, 31.01, 36.67, 40.91.
		/// </summary>
		public void SetupGears()
	{
			//createsGears based on top speed & Gear Count
		
		engineForceValues = new float[numberOfGears];
		// numberOfGears must be at least 1, or the top-gear lookup below indexes -1.
		gearSpeeds = new float[numberOfGears];
		
		
		// Setup the speeds that the gear will give
		int i = 0;
		float traveller = topSpeed;
		for (i = 0; i < numberOfGears; i++)
		{
			if (i > 0)
				gearSpeeds [i] = traveller / 4 + gearSpeeds[i - 1];
			else
				gearSpeeds[i] = traveller / 4;
			
			traveller -= traveller / 4;
		}
		
		//This compensates the engine force to allow the car to reach its maximum speed off the engine force alone, as the drag of the rigidbody and the slip of the wheels will together
		//compensate to limit the cars speed to its TopSpeed.
		
		float Com=topSpeed / gearSpeeds[gearSpeeds.Length-1];
		
		// Force grows with the square of gear speed, times topSpeed over top-gear speed (53.64 /
		// 40.91 ≈ 1.31). First gear gets 13.41² × 1.31 ≈ 236.
		for (i = 0; i < this.numberOfGears; i++){
			float adjSpeed =gearSpeeds[i] *gearSpeeds[i];
			engineForceValues[i] = adjSpeed *Com  ;
		}

	}

	public void SetUpSkidmarks(){
		
		if (skidmarks){
			skidmarks = (Skidmarks) Instantiate(skidmarks,new Vector3(0.0f,0.0f,0.0f), Quaternion.identity);
			skidSmoke = (ParticleEmitter)skidmarks.GetComponentInChildren(typeof(ParticleEmitter));
			// There are four slots, one per wheel, filled by index in UpdateWheelGraphics.
			skidmarkTime = new float[4];
			
			for (int i = 0; i < skidmarkTime.Length; i++){				//zero out list
				skidmarkTime[i] = 0;
			}
		}
		
	}
	
	public void addHealth(float amount){
		
		// Changes are ignored while dead, inactive, finished or frozen, so updateHealth is
		// silently dropped in those states.
		if (isActive == false || health <= 0 || enemyIsFinished == true || cFreezeMode != 0) {
			return;		//self-explanatory...
		}
			
		health += amount;
			
		// Healing past 100 is capped, and the bar is not shown. The bar appears only on damage.
		if (health > 100){		//close to zero is dead
			health = 100;
		}else{
			
			if ((healthBar != null)  &&  (amount < 0) ){		//changed health and need to show it

				// The bar stays up for 100 fixed steps on AIs and 40 on the player.
				if (isPlayer == false){
					cShowHealth = 100;
				}else{
					cShowHealth = 40;
				}

				showChildren(healthBar, true);
		
				var per = health * .01f;
				var hScale = healthBarGreenTF.localScale;
				hScale.y = per;
				healthBarGreenTF.localScale = hScale;
			}

			if (health <= 0){				//check to see if we died from change
				cShowHealth = 0;										//remove healthbar, if dead
				if (healthBar != null)
					showChildren(healthBar, false);
				explode();
			}
		}
	}

	public void updateHealth(float newHealth){
		
		if (newHealth != health){
				
			
			// This turns an absolute value into a delta so the same gates and death check apply.
			// For example, 70 → 40 becomes addHealth(-30).
			addHealth(newHealth  -  health);	//set health via addHealth method, which adds or removes health, not sets it

		}
		
	}
	
	public void explode(){
		
		if (Wheels == null){
			return;
		}	//prevent false blow ups
			
		if (isActive == false){
			return;
		}	// if blown up already, royally suck
			
		if (isPlayer == true){
			
					gun.reset();					//reset the bullets
		}
		
			if (type == "car"){						//stop the player from flying away and pegging you in the face with a random wheel,  while you watch the wheelbits
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
		
			if (snd){						//play audio for death
		
		        snd.PlayOneShot(snd_Explode,1);
				
			}else{
				
				print("WARNING: no snd!");
			}

		
		 // The cleared isActive is what the guard above checks, so a second explode call does
		 // nothing.
		 isActive = false;
		 cGotoCheckpoint = 50;
		
		
		if (RuntimeServices.ToBool(g.multiplayerMode)  &&  !isPlayer){	
			// Multiplayer AIs revive after 1 frame but stay flagged hidden for 120.
			cGotoCheckpoint = 1;
			cHideMe = 120;
		}
		
		if (type == "boat"){
			 cGotoCheckpoint = 110;
		}

	 
		Instantiate(fx_explode, rb.position, Quaternion.identity);		//blow the shit out of the player			
		
		if (isUnderWater == 0){				//on land or Sky, blow off wheels..

			// Before Start fills Wheels it is an empty array, so no tires are thrown.
			foreach (GameObject w in Wheels){

		        Rigidbody blast = (Rigidbody)Instantiate(BlastTire, w.transform.position + new Vector3(0,1,0), Quaternion.identity);
				// Each tire is pushed outward by 900 per unit of distance, then randomly by 1000,
				// then carries the car's velocity.
				blast.AddForce((blast.transform.position - this.transform.position) * 900);
				blast.AddForce(Random.onUnitSphere * 1000);
				blast.velocity +=rb.velocity;
			}
		}
		setVisible(false);
		
		if (RuntimeServices.EqualityOperator(g.multiplayerMode, "arena") && flagAttached){
			flagAttached.drop();
			flagAttached = null;
		}
	}
	
	public  void setVisible (bool @bool){
		
			gun.gameObject.active = @bool;			//turn on/off gun emitters
		
		if (healthBar != null)						//hide health bar
			showChildren(healthBar, @bool);
		
		if ((TurboDust != null)  &&  (@bool == false)){
				showChildren(TurboDust, false);
			
		}
		
			foreach (Wheel w in wheels){
				if (w != null) w.tireGraphic.gameObject.active = @bool;
			}
			
	}
	
	public void revive(){
		
		setVisible(true);	
        isActive = true;
		
		health = 100;
		turboJuice = 100;
		
		
			if (healthBar != null)
				showChildren(healthBar, false);
		
	}
	
	public void gotoCheckpoint(){
		
		cGotoCheckpoint = 0;
		rb.velocity = Vector3.zero;		//stop flinge, while off screen
		rb.angularVelocity = Vector3.zero;
		
		
		if (GameObject.Find("respawn1") != null){			//manually placed respawns are located far apart from the track or in places you can't get back to the track from
			
			// Manual respawns must be numbered respawn1, respawn2 and so on without gaps. The
			// search stops at the first missing number.
			for (var i = 1; i < 999; i++){
				GameObject respObj = GameObject.Find("respawn"+i);
		
			if (respObj == null){break;
			}
			
				if (respObj != prevRespawnObj){			//check to make sure we won't respawn @ previous respawn, as sometimes 2 or 3 in a row are close together
				
					var respDist = Vector3.Distance(tf.position, respObj.transform.position);		//figure out distance between where this conde thinks we are and this respawn object
			
					// A respawn is accepted only between 100 and 900 units away and only if it
					// differs from the last one used. If none fits, the car falls back to the
					// track.
					if ( (respDist > 100)  &&  (respDist < 900)){								//if the distance is less than 100, don't respawn
						
						cStuckframes = 0;
						tf.position = respObj.transform.position;
						prevRespawnObj = respObj;
						
						if (isPlayer)
							moveCamToCar();								//fixes all sorts of weird camera crap, like when respawning
						
						return;
					}
				}
			}
		}
	
		resetToTrack();
	}
	
	public void moveCamToCar(){			//fixes all sorts of weird camera crap, like when respawning
	
		Camera.main.transform.position = tf.position - (tf.forward*10) + new Vector3(0,5,0);
		Camera.main.transform.LookAt(tf.position  +  Vector3.up*2);
		
	}
	
	public void resetToTrack(){					//bring car back to track after explosion or health loss from a Patch
		
		 rb.velocity = Vector3.zero;			//reset flying off screen
		 rb.angularVelocity = Vector3.zero;
		 
		cStuckframes = 0;
		
		if (Game.paths  !=  null  &&  Game.paths.points.length != 0){		//move car back slightly along track from furthest checkpoint, 
												//since car will often explode at some distance down the track
			pCurPathNum -=5;
		
		if (pCurPathNum < 0){ 
			pCurPathNum = 0;
		}
		
		
		if (type == "car"){
					//This iteration figures out a safe respawn, if we are about to go underwater/off road
				int dryPoints = 0;
				
				// This walks further back until 11 points in a row have ground more than 1 unit
				// above the water, so at most 999 steps, and never below point 1. It needs
				// g.water.
				for (int i = 1; i<1000; i++){			//decrement pCurPathNum while it is underwater, so we can find the right spot

					pCurPathNum--;
					
					if (pCurPathNum < 1){
						pCurPathNum = 1;				//safetycheck on number of decrements, so we don't get into a crashing respawn loop
						break;
					}
					
					RaycastHit hit = new RaycastHit();
				
					if (Physics.Raycast((Game.paths.points[pCurPathNum] as Point).position + new Vector3(0,10,0), -Vector3.up, out hit, Mathf.Infinity)){
			
			
						if (hit.point.y > g.water.transform.position.y + 1){ 	//look to see if we found dry land yet.
			
							dryPoints++;
							
							if (dryPoints>10){
								break;
							}
						}else{
							dryPoints = 0;
						}
			
					}
				}
			}
			
			// The car is placed 2 units above the chosen point so it drops onto the road instead
			// of clipping into it.
			tf.position = (Game.paths.points[pCurPathNum] as Point).position + new Vector3(0,2,0);		//move car back
			tf.rotation = (Game.paths.points[pCurPathNum] as Point).rotation;
			
		}else{
			tf.position = startTrans.position;			//move car back
			tf.rotation = startTrans.rotation;
		}
		
		if (isPlayer){
			Camera.main.transform.position = tf.position - (tf.forward*10) + new Vector3(0,5,0);	//moves the camera back to car, so we don't see flying car head-on
		}
	}

		
	public void grind (Grinder grinder){

			if (!isActive){			//can't hurt a dead man
				return;
			}

			addHealth(-10);			//remove health from car for touching hazard
	}


		public  void OnCollisionEnter(Collision col){
			
			if (optimized == true)
				return;
				
			if (col.contacts.Length != 0  &&  fx_spark != null){
		 		GameObject spark = (GameObject)Instantiate(fx_spark, col.contacts[0].point, Quaternion.identity);  
				GameObject.Destroy(spark,1);
			}
		}


		public  void Update(){
			
	    	float angle = 0f;

			if (g == null){				//no game object, no go
				return;
			}
			
		if (g.mode == "countdown" || g.mode== "pan" || g.mode== "init" || g.paused == true){		//don't run this in  countdown mode
				return;
			}
	
		if (cHideMe != 0){
				
				// Truncating to int makes this lose one per frame whenever deltaTime is under a
				// second: 120 - 0.016 = 119.984 becomes 119. So cHideMe counts frames, not
				// seconds.
				cHideMe = (int)(cHideMe - Time.deltaTime);
				
				if(cHideMe <=0){
					cHideMe = 0;
				}
				
			}
			
	        if (isActive == false){	//car is dead, check to see if we need to counts til resurrection
				
				if (cGotoCheckpoint != 0){

					// This has the same one-per-frame truncation, so 50 means about 50 frames
					// until revive.
					cGotoCheckpoint = (int)(cGotoCheckpoint - Time.deltaTime);
					
					if (cGotoCheckpoint <= 0){
						cGotoCheckpoint = 0;
						revive();
						gotoCheckpoint();
					}
				}
				
			}else{

				
		  		addHealth(healthRegenRate * Time.deltaTime);	//slowly regenerate health while active
	
				Vector3 relativeVelocity = tf.InverseTransformDirection(rb.velocity);
				
		  	  // update track for non-multiplayer and black ops multiplayer
				if (!RuntimeServices.ToBool(g.multiplayerMode) || RuntimeServices.EqualityOperator(g.multiplayerMode, "arena")){
				
	            	updatePathPos();									//move car along the track
					
				}

				if (isPlayer == true){
					
					if (cFreezeMode != 0){
						pressingTurbo = false;
						turboActive = false;
						throttle = 0;
						steer = 0;
						
						// In multiplayer races, frozen players keep their momentum. Elsewhere they
						// stop dead.
						if (!RuntimeServices.EqualityOperator(g.multiplayerMode, "race")){		//only freeze in non-race MP
							
							rb.velocity = Vector3.zero;
							rb.angularVelocity = Vector3.zero;
						}
					}else{
						
		            	//Global: Player control to Accelerate
						
		            	if (type == "jet"){
		            		throttle = 1;
						}else{
							throttle = Input.GetAxis("Vertical");
						}
		            	
		            	steer = Input.GetAxis("Horizontal");

		            	
		            	CheckHandbrake();					//Car: tie handbrake physics to control
						
						if (steer != 0  ||  throttle != 0){
							timeOfLastActivity = Time.time;
						}

						
		            	if (Input.GetKeyDown("r")){
							
							if (RuntimeServices.ToBool(g.multiplayerMode)){
							
								var secondsFromlastRespawn = Time.time - prevSuicideTime;
							
								// Multiplayer resets are limited to one per 10 s. 3.2 s after the
								// last one, the message reads 7 seconds.
								if (secondsFromlastRespawn > 10){
									selfDestruct("Commited Suicide!");
									prevSuicideTime = Time.time;
								}else{
									
									g.inform("[You cannot Reset for " + Mathf.CeilToInt(10 - secondsFromlastRespawn) + " seconds]");
								}

							
								
							}else{
								resetToTrack();
							}
						}
						
		            
						if (type == "car" || type == "boat"){				//not for jet, because jets are floaty
							if (cJumpLock == 0){
								// Jumping needs two wheels down and the 50-step lock from the last
								// jump expired.
								if (pTotalWheelsOnGround >= 2){
									if (Input.GetKey(KeyCode.Space)){
										
										jump();
									
									}
		    					}
							}
						}
					}
	        	}else{		//not user player car, AI control

					if (!RuntimeServices.ToBool(g.multiplayerMode)){			//black ops, disregard enemy AI
						if (Game.paths.points.length != 0){
				        	Point goalP = (Game.paths.points[pGoalPathNum] as Point);
				        	Vector3 relativePos = tf.InverseTransformPoint(goalP.position);			//where is the current path point we are headed
				        	// Atan2 divided by pi puts the target's bearing in -1..1. A point 45°
				        	// to the right gives 0.25, which becomes steer 1 at the default twitch
				        	// of 4.
				        	angle = (Mathf.Atan2(relativePos.x, relativePos.z) / Mathf.PI);		//find the angle of the current path point from our car
				        	
							steer = angle * enemySteerCoef;					// Twitch controls (low value = less responsive, High = twitchy, erratic
							// Sharper bearings cut speed. With enemySpeedCoef 1 and angle 0.25,
							// the coefficient is 1 - 0.3 = 0.7 before the limits below.
							throttleCoef = enemySpeedCoef - Mathf.Abs( angle * enemySlowTurnsCoef );	//enemy speed on straights are faster than turns by default, subtract value from throttle coef to slow down
				        	var diffInChecks = 0;
								
							if (pCurLap == g.car.pCurLap){
								// This is a rubber band against the player on the same lap. Being
								// 5 points ahead scales speed by 0.95, and being 10 behind scales
								// it by 1.10.
								diffInChecks = pCurPathNum + 1 - g.car.pCurPathNum;
						
								if (g.car.cFreezeMode == 0){
									throttleCoef = throttleCoef * (1 - (diffInChecks  * .01f));
								
							       	// An AI more than (10 - unlockLevel) points behind is stepped
							       	// one point forward and moved onto its goal point.
							       	if (diffInChecks < -(10-g.unlockLevel)){
							        		
							        		if (pCurPathNum+1 < pGoalPathNum){

												pCurPathNum ++;							//takes steps closer to player if AI is getting too far away or not catching up
												tf.position =  (Game.paths.points[pGoalPathNum] as Point).position;
												updatePathPos();
											} 
				       			}
							}
							}
				        	
							var extraPower = (g.unlockLevel * .05f);
							
							if (extraPower > .25f){
								extraPower = .25f;
							}
							
							// The bonus grows 5% per unlock level and stops at 25%. The result is
							// then held to 0.8..1.2.
							throttleCoef *= (1 + extraPower );									//make easier AIs faster as player progresses through game

				        	if (throttleCoef < .8f)
				        		throttleCoef = .8f;
							
							if (throttleCoef > 1.2f){
								throttleCoef = 1.2f;
							}
							
							if (type == "boat"){
								// Boats are scaled after that limit, so a boat's coefficient can
								// go past 1.2.
								throttleCoef *= (2 + (g.unlockLevel * .04f));
							}

				        	throttle = 1;
						}
					
					}
				}
	
					if (enemyIsFinished){	//if enemy finishes his laps, it freezes and is done with the game during object detection
						throttle = 0;
						steer = 0;
						handbrake = true;
						turboActive = false;
					}else{
						
					bool pressingTurboKey = false;
					
					if (isPlayer){
						if (type == "jet"){
							if (Input.GetKey(KeyCode.W))
								pressingTurboKey = true;
						}else{
							if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
								pressingTurboKey = true;
						}
					}else{
						
						if (RuntimeServices.ToBool(g.multiplayerMode)){		//Black Ops auto boost
							
							pressingTurboKey = muTurboActive;

						}else{
							// The AI only boosts with at least two wheels down and the target
							// almost straight ahead.
							if ((pTotalWheelsOnGround >= 2)  &&  (Mathf.Abs(angle) < .02f)){
								pressingTurboKey = true;
							}
						}
					}
						
	        			//Global: ability to press turbo button - in PLAYER and AI object,
				        		//also: added  cFreezeMode to turn off turbo as well as movement
				
	        		if (cFreezeMode != 0){
	        			pressingTurboKey = false;
	        		}
	        		
		        	if (pressingTurboKey == true){
		        		
						if (turboJuice > 0){							//burn turbo
							
		        			if (turboActive){
								turboJuice -= (Time.deltaTime * turboJuiceBurnRate);
							}
		        			
							if (turboJuice < 0){
								turboJuice = 0;
								
		        				if (turboActive){
									sndBoost.Stop();
									sndBoost.PlayOneShot(snd_ThrustPowerdown);
								}
							}
						}
						
		        		if (turboActive == false){								//start turbo
							// Turbo only starts above 20 juice. It burns 30 per second and
							// recharges 5 per second, so a full tank lasts about 3.3 s, and
							// refilling from 0 to 20 takes 4 s.
							if (turboJuice > 20){
						
			        			sndBoost.Stop();
								sndBoost.PlayOneShot(snd_Boost);
						
								pressingTurbo = true;
								turboActive = true;
							}
						}
						
							pressingTurbo = true;
		        	}else{ 												//NOT pressing turbo key.  but it may still be BURNING current juice
			        				if (pressingTurbo && turboActive){
			        					turboActive = false;
			        					sndBoost.Stop();						//stop boost sound smoothly, if it isn't already playing nothing happens
			        					sndBoost.PlayOneShot(snd_ThrustPowerdown);
			        				}

									turboActive = false;
					}
					
					if (turboActive == false){						//RECHARGE
						
						if (turboJuice < 100){
							
		        			turboJuice += (Time.deltaTime * turboJuiceRechargeRate);
						}
					}
					
					if (turboJuice <=0){
						turboActive = false;
					}
					
					if (isPlayer){//Update Turbo Meter
						
						if (Game.speedometerVers == 2){//new round speedometer
							
							// The round speedometer always uses a depth of 5, whatever turboMeterZ
							// was set to.
							turboMeterZ = 5;
							
							// Full juice puts the meter at 0 and an empty tank at turboMeterZ. The
							// next step shifts it by -2.25, so the round meter spans -2.25 to
							// 2.75.
							var turboMeterPerZ = turboMeterZ - ((turboJuice/100) * turboMeterZ);		//invert: 0 means full juice
	    					var newTurboMZ = turboMeter.transform.localPosition;
							newTurboMZ.z = turboMeterPerZ;
							turboMeter.transform.localPosition = newTurboMZ;
							
							var newTurboMidZ = turboMeter.transform.localPosition;
							newTurboMidZ.z = newTurboMidZ.z - 2.25f;
							turboMeter.transform.localPosition = newTurboMidZ;
							
						}else{
							var turboMeterPerZ = turboMeterZ - ((turboJuice/100) * turboMeterZ);		//invert: 0 means full juice
	    					var newTurboMZ = turboMeter.transform.localPosition;
							newTurboMZ.z = turboMeterPerZ;
							turboMeter.transform.localPosition = newTurboMZ;
						}

					}


					if (turboActive == true){			//set Global torque for boost
						throttle = 1;
					}
						
					//DUST
		                
					if (TurboDust != null){			//Black Ops only
								
						if (turboActive){
							showChildren(TurboDust, true);
						}else{
							showChildren(TurboDust, false);
						}
	            	}
	
					// Stuck detection waits until more than 3 points have been met this lap. It
					// then needs 30 frames of throttle below 3 m/s.
					if (pcPathsMetCurLap > 3){						//if car is stuck, flip circuits to actually get unstuck
						
						if (throttle != 0  &&  rb.velocity.magnitude < 3){
								
								cStuckframes = cStuckframes + 1;
								
								if (cStuckframes  > 30){
									print ("STUCK");
									cStuckframes = 0;
									resetToTrack();
								}
						}else{
							cStuckframes = 0;
						}
					}



		            // A z angle between 80 and 280 means the car has rolled past 80° either way.
		            // It must stay there for resetTime (5 s) before flipping.
		            if (tf.localEulerAngles.z > 80 && tf.localEulerAngles.z < 280) resetTimer += Time.deltaTime;		//race mode - detects flipped-over car
		            else resetTimer = 0;
					if (resetTimer > resetTime) 	FlipCar();
				
		    		if (type == "car" || type == "jet"){
						UpdateWheelGraphics (relativeVelocity);					
					}else if (type == "boat"){
						UpdateBoatGraphics(relativeVelocity);
					}
					if (g.water != null){											//water drowning
						// Below water level minus 5, cars and jets lose 100 health per second, so
						// full health drowns in about a second. isUnderWater counts frames, so the
						// splash plays once.
						if (tf.position.y < waterY - 5){							//water level is 5m below top of body probably for cars only
							isUnderWater += 1;
							if (isUnderWater  ==1){
								snd.PlayOneShot(snd_Splash);
								Instantiate(fx_splash, tf.position, Quaternion.identity);
							}
							
							if ((type == "car") || (type == "jet")){					//only go thru watery death if the player is not a boat
								if (isNetEnemy == false){
									addHealth(-100 * Time.deltaTime);
									
									if (health <= 0){
										print ("Car: DROWN!");
										selfDestruct("Drowned!");
									}
								}
							}
							
						}else{
							isUnderWater = 0;
						}
					}
		        }
		    }
		}

	public void selfDestruct(object msg){

		addHealth(-100);
		
			if (isPlayer  &&  RuntimeServices.ToBool(g.multiplayerMode)){
				gameObject.SendMessage("netSelfDestruct", msg);
			}
	}

	//***************************Fixed update Sliding / skidding **********************
		public  void FixedUpdate(){
		
			if (g == null){				//no game object, no go
				return;
			}

			if (g.paused == true){
				return;
			}

	    
		// A positive camera-space z means the car is in front of the camera.
		if (Camera.main.transform.InverseTransformPoint(tf.position).z > 0){
				isInFront = true;
			}else{
				isInFront = false;
			}//checks to see if the car is behind the camera
	
		//draw cars close to our distance.
		
		distToCam = Vector3.Distance(tf.position, Camera.main.transform.position);
		
		
		if (isPlayer == false){
			
			// Distant or behind-camera AIs swap to the proxy mesh. While optimized they also skip
			// sparks and skidmarks.
			if ((isInFront == true) && (distToCam <= 80)){
				if (optimized == true){
					showChildren(proxyVis, false);
					showChildren(carVis, true);
					optimized = false;
				}
				
				
			}else{
				if (optimized == false){
					optimized = true;
					showChildren(proxyVis, true);
					showChildren(carVis, false);
				}
			}
		}
		
		float angleDelta = 0;
		var relativeVelocity = tf.InverseTransformDirection(rb.velocity);
		
		
		if ((isUnderWater != 0) && (type != "boat")){		//force custom friction under water
		
				// The car loses 20% per step overall, and y is cut further, to 0.56 of its
				// previous value.
				rb.velocity = rb.velocity * .8f;
						var velQ = rb.velocity;
						velQ.y = velQ.y * .7f;
						rb.velocity = velQ;
								rb.angularVelocity = rb.angularVelocity * .9f;
		}
		
		if (tf.position.y < waterY){
			isOnWater += 1;
		}else{
			isOnWater = 0;
		}
		
		
		if (g.inAuthoring){
			if (Input.GetKey("k")) addHealth(-1);		//Dev Cheat: drain health in authoring mode
		}

		if (isActive == false){ 	//apply initial fliping forces for the car diving into the water
	
			rb.velocity = rb.velocity *.97f;			//slow 
				
			var velB = rb.velocity;
			velB.y = velB.y * (.96f);			//keep car from hitting the water at once
			rb.velocity = velB;
	
		}else{
			
			if (type == "boat"){
			

				var playSplash = false;
				// The splash fires only on the first step at water level while falling faster than
				// 16 m/s.
				if ((isOnWater == 1)  &&  (rb.velocity.y < -16)){
					playSplash = true;
				}
				
				if (playSplash == true){
					snd.PlayOneShot(snd_Splash);
					Instantiate(fx_splash, tf.position, Quaternion.identity);
				}
	            Vector3 rAngVel = rb.angularVelocity;
	            	// Boat yaw rate is set directly from steer, up to 2.5 rad/s, not steered
	            	// through wheels.
	            	rAngVel.y = (steer * 2.5f);
	            rb.angularVelocity = rAngVel;
	    		
				if (isOnWater != 0){								//boat ONT Water physics:
						rb.velocity = rb.velocity * .97f;				//slow down while on water
			    		
						angleDelta = waterY - tf.position.y;			//amount we are above or below water
						if (angleDelta > 0){							//boat is under water
							// The upward force grows with depth below waterY. 0.1 below gives mass
							// × 10.
							rb.AddForce (0, angleDelta  *  rb.mass * 100, 0);	//push down towards water
					
							var velQ = rb.velocity;
							velQ.y = velQ.y * .97f;
							rb.velocity = velQ;
							
				           rb.AddRelativeTorque (tf.forward.y * rb.mass  *  80 * (angleDelta+1), 0, 0);			//level if the boat is too extreme in pitch
				           rb.AddRelativeTorque (0, 0, -tf.right.y * rb.mass  *  80 * (angleDelta+1));			//level if the boat is too extreme in roll
				           
			           		if (relativeVelocity.z > 0){
			           			if (rb.angularVelocity.x > -.2f){
			   						rb.AddRelativeTorque (-relativeVelocity.z * rb.mass * .1f, 0, 0);				//keep boat from rolling too easily suddenly (fwd 3x)
				   				}
						   	}
						   	
	                       	rb.AddRelativeTorque (0, 0, -relativeVelocity.z * rb.angularVelocity.y * rb.mass * .1f);	//flip out on turns
				            
		           			rb.angularVelocity = rb.angularVelocity * (.8f);				//stop crazy spinning
			    		
		           	}
			    }else{	//boat IN AIR:
			    
		           		
		           		rb.angularVelocity = rb.angularVelocity *(.4f);		//stop crazy spinning in the air
			    		
		           		rb.velocity = rb.velocity * (.996f);		
		           		rb.AddForce (Vector3.down*rb.mass*2);						//add force when in air, similar to gravity, but adjustable
					
		           		rb.AddRelativeTorque (tf.forward.y * rb.mass  *  120, 0, 0);			//level if the boat is too extreme in pitch
				        rb.AddRelativeTorque (0, 0, -tf.right.y * rb.mass  *  40);			//level if the boat is too extreme in roll
			    }
				}

		
		if (g.mode == "countdown" || g.mode== "pan"){		//freeze cars for countdown sequence
		        
			 // Only x and z are zeroed, so cars still settle onto the ground during the countdown.
			 var velX = rb.velocity;
				velX.x = 0;
				rb.velocity = velX;

	 	  	var velZ = rb.velocity;
				velZ.z= 0;
				rb.velocity = velZ;
			
		   	
		}else{

	    	if (cResetToTrackLock != 0)
	        	 cResetToTrackLock--;

			
/*
TYPE SWITCH *************************************************************************************
*/
		
			switch (type){
				case "car":			//***** CAR  **********
				
					// pTotalWheelsOnGround is still last step's count here, because it is
					// recounted below.
					if (pTotalWheelsOnGround > 0  &&  pTotalWheelsOnGround < 4){			// upright the car if we are in air
						//upright spring tag
						rb.AddRelativeTorque(tf.forward.y * rb.mass * pUprightSpringCoef, 0, -tf.right.y * rb.mass * pUprightSpringCoef);
		        	
						//slow down car in air
						var xVel = rb.angularVelocity;
							xVel.x = xVel.x * (.98f);		//stay upright while we are flying
							rb.angularVelocity = xVel;
		
						var zVel = rb.angularVelocity;
							zVel.z = zVel.z * (.98f);		//stay upright while we are flying
							rb.angularVelocity = zVel;
		            	
					}
					
					if (throttle == 0  &&  steer == 0  ){
						if (pTotalWheelsOnGround > 2){					//when 1 wheel, full roll causes accel/decel problems
							// Coasting under 10 m/s loses 4.5–5% per step (0.955 at 5 m/s), and
							// below 1 m/s the car stops outright.
							if (rb.velocity.magnitude < 10){					//prevent car from rolling forever down the road w/o throttle input
								var sped = .95f + (rb.velocity.magnitude * .001f);
								rb.velocity = rb.velocity * sped;
									if (rb.velocity.magnitude < 1)
										rb.velocity = rb.velocity *0;
							}
						}
					}

					//numberOfGrounded wheels
					pTotalWheelsOnGround = 0;


			        foreach (Wheel w in wheels){
			            if (w.collider.isGrounded)
							pTotalWheelsOnGround ++;
					}

				    //drive & steer wheel stuff
					canDrive = false;
					canSteer = false;
				    
					foreach (Wheel w in wheels){
						if (w.collider.isGrounded){
							if (w.steerWheel){
								canSteer = true;
							}
							
							if (w.driveWheel){
								canDrive = true;
							}
						}
					}
					
					break;
					
	    		case "boat":			//handle boat specific throttle
		    		if (isOnWater > 0){						//need drag physics
						// This fakes four or zero wheels so the jump check (two or more) and the
						// extra-gravity check treat boats on water as grounded.
						pTotalWheelsOnGround = 4;				//fix issue in CalculateEnginePower, where 0 wheels causes abs problems
						
						
					}else{
						pTotalWheelsOnGround = 0;				//fix issue in CalculateEnginePower, where 0 wheels causes abs problems
					}
				    
				    if (isOnWater == 0){						//turn off turbo in air
						canDrive = false;
					}else{
						canDrive = true;
					}

					canSteer = true;
					
					if (turboActive){
						canDrive = true;
					}
		            
					break;
				
				case "jet":
					canDrive = true;
					canSteer = true;

	    rb.angularVelocity = rb.angularVelocity * (.9f);		//stay upright while we are flying
			            
		
		rb.velocity = rb.velocity * (airFrict);		
		rb.AddForce (Vector3.down*rb.mass*2);					//add force when in air, similar to gravity, but adjustable
		
		
        Vector3 aimLocation = Input.mousePosition;							//translate mouse pos to ships 3d space - detectMidAir
            // Aim is held to a 728 × 500 screen area. The target is 1000 units down the mouse ray,
            // raised 80.
            aimLocation.x = Mathf.Clamp(aimLocation.x, 0, 728);
            aimLocation.y = Mathf.Clamp(aimLocation.y, 0, 500);

			int hoverForce = 2;
		
           	Vector3 targetPoint = Camera.main.ScreenPointToRay(aimLocation).GetPoint(1000) + new Vector3(0,80,0);

			Quaternion targetRotation = Quaternion.LookRotation (targetPoint - tf.position);
			
			//tilt visual based on x pos of mouse from center.
			var normalTilt = (aimLocation.x - (Screen.width/2)) * .2f;
				
			var tiltX_Q = targetRotation.eulerAngles;
				tiltX_Q.z = -normalTilt;
				targetRotation.eulerAngles = tiltX_Q;			
		
		// Turns toward the aim at a slerp rate of 2 per second, so large aim changes ease in.
		tf.rotation = Quaternion.Slerp(tf.rotation, targetRotation, hoverForce * Time.deltaTime);
		
				break;
			}//end of type switch


       CalculateEnginePower (relativeVelocity);			
			
       ApplyThrottle (canDrive, relativeVelocity);		//canDrive controls whether or not the controls do anything
       
	   	if (type == "car"){
       		
       		//apply controls
       		ApplySteering (canSteer, relativeVelocity);
           
				//*********************ROLLS: rolls driving way left/right
		    		if (pTotalWheelsOnGround > 1){
		    			
		    			// Steering with throttle stacks another 0.99, about 0.97 per step in
		    			// total.
		    			if (handbrake == false){
		    					rb.velocity = rb.velocity *(.98f);
		    			
		    			}else{
		                		rb.velocity = rb.velocity *(.985f);
						}
		    		
		    			if (steer != 0  &&  throttle != 0 ){
		    					rb.velocity = rb.velocity *(.99f);
		    			
		    			}
					}
	    }	    
	    
	
	    if (cShowHealth != 0){
			var per = health * .01f;
			var hScale = healthBarGreenTF.localScale;
			hScale.y = per;
			healthBarGreenTF.localScale = hScale;
	    	
			if ((--cShowHealth == 0) && (healthBar != null)){
				showChildren(healthBar, false);
			}
		}
		
        if (cJumpLock != 0){
        	cJumpLock--;
        }

        // Only AIs have extra gravity (2). It is applied twice unless all four wheels are down, so
        // airborne AIs get 4 × mass downward.
        if (xtraGravCoef != 0){						//additional gravfy in the air  
        	rb.AddForce(0,-rb.mass  *  xtraGravCoef,0);
        	
        	if (pTotalWheelsOnGround < 4){
				rb.AddForce(0,-rb.mass  *  xtraGravCoef,0);
        	}
        }
    }
}
}

	public void jump(){
		
		cJumpLock = 50;
		snd.PlayOneShot(snd_Jump, .4f);
		
		var jumpVel = rb.velocity;
		jumpVel.y = rb.velocity.y + pJumpForce;			//kick the car upward
		rb.velocity = jumpVel;
		
		if (type == "car"){
			rb.angularVelocity = rb.angularVelocity * .2f;
		}
		
		if (type == "boat"){
			// Caps a boat's upward speed at the jump kick so repeated jumps can't stack.
			if (rb.velocity.y > pJumpForce){			//don't let boats stack jumps
				var capVel = rb.velocity;
				capVel.y = pJumpForce;
				rb.velocity = capVel;
			}
		}
	}

	public void CheckHandbrake(){
		
		if (Input.GetKey("x") || cFreezeMode != 0){
			
			if (!handbrake){
				handbrake = true;
				handbrakeTime = Time.time;
				// With the default drag x of 2, the handbrake halves it to 1 until released.
				dragMultiplier.x = initialDragMultiplierX * handbrakeXDragFactor;
				
				if (TailLightL != null){
					TailLightL.enabled = true;
					TailLightR.enabled = true;
				}
				
				wfc.stiffness = .5f;				//loosen the sideways grip
				foreach (Wheel w in wheels){
					w.collider.sidewaysFriction = wfc;
				}
			}
			
		}else if (handbrake){
			
			handbrake = false;
			
			if (TailLightL != null){
				TailLightL.enabled = false;
				TailLightR.enabled = false;
			}
			
			// The ease-back lasts as long as the handbrake was held, capped at 5 s.
			StartCoroutine(StopHandbraking(Mathf.Min(5, Time.time - handbrakeTime)));
			
			wfc.stiffness = stiffness;				//restore the sideways grip
			foreach (Wheel w in wheels){
				w.collider.sidewaysFriction = wfc;
			}
		}
	}

	public IEnumerator StopHandbraking(float seconds){
		
		float diff = initialDragMultiplierX - dragMultiplier.x;
		handbrakeTimer = 1;
		
		// Pressing the handbrake again ends the ease early and leaves the new handbrake's drag.
		while (dragMultiplier.x < initialDragMultiplierX && !handbrake){		//ease the drag back in
			dragMultiplier.x += diff * (Time.deltaTime / seconds);
			handbrakeTimer -= Time.deltaTime / seconds;
			yield return null;
		}
		
		if (handbrake) yield break;
		dragMultiplier.x = initialDragMultiplierX;
		handbrakeTimer = 0;
	}

	public void FlipCar(){
		
		// LookRotation with the default up keeps the heading and removes the roll.
		tf.rotation = Quaternion.LookRotation(tf.forward);
		tf.position += Vector3.up * .5f;
		rb.angularVelocity = rb.angularVelocity * .8f;
		resetTimer = 0;
		currentEnginePower = 0;
	}

	public void UpdateWheelGraphics(Vector3 relativeVelocity){
		
		wheelCount = -1;
		
		foreach (Wheel w in wheels){
			
			wheelCount += 1;
			WheelCollider wheelCol = w.collider;
			WheelHit hit = new WheelHit();
			
			if (wheelCol.GetGroundHit(out hit)){
				
				w.wheelGraphic.localPosition = wheelCol.transform.up * (wheelRadius + wheelCol.transform.InverseTransformPoint(hit.point).y);
				w.wheelVelo = rb.GetPointVelocity(hit.point);
				w.groundSpeed = w.wheelGraphic.InverseTransformDirection(w.wheelVelo);
				
				if (skidmarks && distToCam < 300){			//skid fx only near the camera
					
					int wheelIndex = (int)wheelCount;
					
					// Skid output is batched per wheel until 0.02 s has built up, or emitted at
					// once when no skidmark is open. skidmarkTime has one slot per wheel, so at
					// most four wheels.
					if (skidmarkTime[wheelIndex] < .02f && w.lastSkidmark != -1){
						skidmarkTime[wheelIndex] += Time.deltaTime;
					}else{
						
						float dt = skidmarkTime[wheelIndex] == 0 ? Time.deltaTime : skidmarkTime[wheelIndex];
						skidmarkTime[wheelIndex] = 0;
						
						float handbrakeSkidding = (handbrake && w.driveWheel) ? w.wheelVelo.magnitude * .3f : 0;
						float skidGroundSpeed = Mathf.Abs(w.groundSpeed.x) - skidThresh;
						Vector3 staticVel = tf.TransformDirection(skidSmoke.localVelocity) + skidSmoke.worldVelocity;
						
						// Dust emits every (1 + floor(speed/10)) frames. At 25 m/s that is every
						// 3rd frame.
						if (throttle != 0 && g.cframe % (1 + Mathf.FloorToInt(w.wheelVelo.magnitude * .1f)) == 0){		//dust while driving
							skidSmoke.Emit(hit.point + new Vector3(Random.Range(-.1f, .1f), Random.Range(-.1f, .1f), Random.Range(-.1f, .1f)), staticVel + (w.wheelVelo * .05f), Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(skidGroundSpeed * .1f, .5f, 1), Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
						}
						
						// skidThresh / 3 is integer division (20 / 3 = 6), so handbrake skids need
						// a drive wheel moving faster than 20 m/s.
						if (skidGroundSpeed > 0 || handbrakeSkidding > skidThresh / 3){
							
							if (w.lastSkidmark != -1){				//fill the gap since the last emit
								float emission = Random.Range(skidSmoke.minEmission, skidSmoke.maxEmission);
								float lastParticleCount = w.lastEmitTime * emission;
								float currentParticleCount = Time.time * emission;
								// Particles are spread along the line from the last emit point, so
								// fast wheels leave a continuous trail instead of gaps.
								int noOfParticles = Mathf.CeilToInt(currentParticleCount) - Mathf.CeilToInt(lastParticleCount);
								int lastParticle = Mathf.CeilToInt(lastParticleCount);
								
								for (int i = 0; i <= noOfParticles; i++){
									float particleTime = Mathf.InverseLerp(lastParticleCount, currentParticleCount, lastParticle + i);
									skidSmoke.Emit(Vector3.Lerp(w.lastEmitPosition, hit.point, particleTime) + new Vector3(Random.Range(-.1f, .1f), Random.Range(-.1f, .1f), Random.Range(-.1f, .1f)), staticVel + (w.wheelVelo * .05f), Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(skidGroundSpeed * .1f, .5f, 1), Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
								}
							}else{
								skidSmoke.Emit(hit.point + new Vector3(Random.Range(-.1f, .1f), Random.Range(-.1f, .1f), Random.Range(-.1f, .1f)), staticVel + (w.wheelVelo * .05f), Random.Range(skidSmoke.minSize, skidSmoke.maxSize) * Mathf.Clamp(skidGroundSpeed * .1f, .5f, 1), Random.Range(skidSmoke.minEnergy, skidSmoke.maxEnergy), Color.white);
							}
							
							// Marks need sideways speed above skidThresh + skidmarksThresh, 35 m/s
							// with the defaults. Smoke alone needs only 20.
							if (skidGroundSpeed > skidmarksThresh){
								
								if (isPlayer){
									sound.Skid(Mathf.Clamp01(skidGroundSpeed * .05f));
								}
								
								if (!optimized && Vector3.Distance(hit.point, w.lastEmitPosition) > skidmarks.minDistance){
									w.lastEmitPosition = hit.point;
									w.lastEmitTime = Time.time;
									// Mark strength is scaled by how hard the wheel presses, as
									// hit force over spring, clamped to 0..1.
									w.lastSkidmark = skidmarks.AddSkidMark(hit.point + (rb.velocity * dt), hit.normal, (skidGroundSpeed * .1f + handbrakeSkidding) * Mathf.Clamp01(hit.force / wheelCol.suspensionSpring.spring), w.lastSkidmark);
								}
							}
						}else{
							w.lastSkidmark = -1;
						}
					}
				}
				
			}else{			//wheel in the air
				
				w.wheelGraphic.position = wheelCol.transform.position + (-wheelCol.transform.up * suspensionRange);
				
				if (w.steerWheel){
					w.wheelVelo *= .9f;
				}else{
					w.wheelVelo *= .9f * (1 - throttle);
				}
				
				if (skidmarks){
					w.lastSkidmark = -1;
				}
			}
			
			if (w.steerWheel){
				// Front wheel graphics sit under a steer column built in SetupWheel, so yawing the
				// parent turns the wheel without fighting the tire spin.
				Vector3 steerAngles = w.wheelGraphic.parent.localEulerAngles;
				steerAngles.y = steer * maximumTurn;
				w.wheelGraphic.parent.localEulerAngles = steerAngles;
				w.tireGraphic.Rotate(Vector3.right * (w.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);
				
			}else if (!handbrake && w.driveWheel){
				w.tireGraphic.Rotate(Vector3.right * (w.groundSpeed.z / wheelRadius) * Time.deltaTime * Mathf.Rad2Deg);
			}
		}
	}

	public void UpdateBoatGraphics(Vector3 relativeVelocity){
		
		// A wake segment drops every 3–5 units of travel. Its height is pinned 0.2 above the water
		// and its x and z rotation are cleared.
		if (Vector3.Distance(prevWakeSegPos, tf.position) > 2 + Random.Range(1f, 3f)){		//drop a new wake segment
			
			WakeSeg seg = (WakeSeg)Instantiate(wakeSeg, tf.position, tf.rotation);
			seg.setParent(this);
			
			var segPos = seg.transform.position;
			segPos.y = g.water.transform.position.y + .2f;
			seg.transform.position = segPos;
			
			var segRot = seg.transform.localRotation;
			segRot.x = 0;
			seg.transform.localRotation = segRot;
			
			segRot = seg.transform.localRotation;
			segRot.z = 0;
			seg.transform.localRotation = segRot;
			
			prevWakeSegPos = tf.position;
		}
		
		Vector3 localVel = tf.InverseTransformDirection(rb.velocity);
		float sprayX = Mathf.Abs(localVel.z) * .1f + localVel.x * 1.2f;
		
		//right spray
		ParticleEmitter sprayR = wakeSprayR.particleEmitter;
		
		var sprayLocalVel = sprayR.localVelocity;
		// The right spray only throws outward, 0..100, and the left only -100..0.
		sprayLocalVel.x = Mathf.Clamp(sprayX, 0, 100);
		sprayR.localVelocity = sprayLocalVel;
		
		var sprayWorldVel = sprayR.worldVelocity;
		sprayWorldVel.y = -Mathf.Abs(localVel.x) * .2f;
		sprayR.worldVelocity = sprayWorldVel;
		
		sprayLocalVel = sprayR.localVelocity;
		sprayLocalVel.z = localVel.z * .5f;
		sprayR.localVelocity = sprayLocalVel;
		
		if (isOnWater == 0){			//shrink spray while airborne
			sprayR.minSize = sprayR.minSize * .98f;
			sprayR.maxSize = sprayR.maxSize * .98f;
		}else{
			sprayR.minSize = rb.velocity.magnitude * .04f;
			sprayR.maxSize = sprayR.minSize * 2;
		}
		
		var sprayPos = wakeSprayR.transform.localPosition;
		sprayPos.x = sprayR.maxSize * .3f;
		wakeSprayR.transform.localPosition = sprayPos;
		
		//left spray
		sprayX = -(Mathf.Abs(localVel.z) * .1f) + localVel.x * 1.2f;
		ParticleEmitter sprayL = wakeSprayL.particleEmitter;
		
		sprayLocalVel = sprayL.localVelocity;
		sprayLocalVel.x = Mathf.Clamp(sprayX, -100, 0);
		sprayL.localVelocity = sprayLocalVel;
		
		sprayWorldVel = sprayL.worldVelocity;
		sprayWorldVel.y = -Mathf.Abs(localVel.x) * .2f;
		sprayL.worldVelocity = sprayWorldVel;
		
		sprayLocalVel = sprayL.localVelocity;
		sprayLocalVel.z = localVel.z * .5f;
		sprayL.localVelocity = sprayLocalVel;
		
		if (isOnWater == 0){
			sprayL.minSize = sprayL.minSize * .98f;
			sprayL.maxSize = sprayL.maxSize * .98f;
		}else{
			sprayL.minSize = rb.velocity.magnitude * .04f;
			sprayL.maxSize = sprayL.minSize * 2;
		}
		
		sprayPos = wakeSprayL.transform.localPosition;
		sprayPos.x = -sprayL.maxSize * .3f;
		wakeSprayL.transform.localPosition = sprayPos;
		
		if (isOnWater != 0){				//water skid sound
			// sprayX is the left value here. Sound needs |sprayX| above 35 with the defaults.
			float skidAmount = Mathf.Abs(sprayX) - skidThresh;
			if (skidAmount > skidmarksThresh){
				sound.Skid(Mathf.Clamp01(Mathf.Abs(sprayX) * .02f));
			}
		}else{
			sound.Skid(0);
		}
	}

	/// <summary>
	/// Power falls 200 per second with no throttle and 300 per second when throttle opposes motion.
	/// It rises when they agree, then is clamped to the current gear's band of engineForceValues.
	/// </summary>
	public void CalculateEnginePower(Vector3 relativeVelocity){
		
		if (throttle == 0){
			currentEnginePower -= Time.deltaTime * 200;
		}else if (HaveTheSameSign(relativeVelocity.z, throttle)){
			// This is power as a fraction of top-gear force, doubled. Half of top force gives
			// normPower 1.
			float normPower = (currentEnginePower / engineForceValues[engineForceValues.Length - 1]) * 2;
			currentEnginePower += Time.deltaTime * 200 * EvaluateNormPower(normPower);
		}else{
			currentEnginePower -= Time.deltaTime * 300;
		}
		
		// With currentGear 0, power is capped at engineForceValues[0], the first gear's force.
		if (currentGear == 0){
			currentEnginePower = Mathf.Clamp(currentEnginePower, 0, engineForceValues[0]);
		}else{
			currentEnginePower = Mathf.Clamp(currentEnginePower, engineForceValues[currentGear - 1], engineForceValues[currentGear]);
		}
	}

	public void ApplyThrottle(bool canDrive, Vector3 relativeVelocity){
		
		if (canDrive){
			
			float throttleForce = 0;
			float brakeForce = 0;
			
			if (HaveTheSameSign(relativeVelocity.z, throttle)){
				throttleForce = Mathf.Sign(throttle) * currentEnginePower * rb.mass;
				
				if (handbrake){
					throttleForce *= handBrakeForwardThrottleCoef;
				}
			}else{
				// Braking uses the first gear's force in the throttle's direction. This is also
				// how the car starts reversing from a standstill.
				brakeForce = Mathf.Sign(throttle) * engineForceValues[0] * rb.mass;
			}
			
			if (turboActive){
				throttleForce *= turboThrottleCoef;
				
				if (type == "boat" && isOnWater == 0){		//weak boost for boats in the air
					throttleForce *= .35f;
				}
			}
			
			if (throttle != 0){
				// Force is scaled by deltaTime, so changing the fixed timestep changes the push
				// per step.
				Vector3 force = tf.forward * Time.deltaTime * (throttleForce * throttleCoef + brakeForce);
				
				if (type != "jet"){
					// Vertical thrust is halved for everything but jets, so ramps don't launch
					// cars and boats upward as hard.
					force.y = force.y * .5f;
				}
				
				rb.AddForce(force);
			}
		}
	}

	public void ApplySteering(bool canSteer, Vector3 relativeVelocity){
		
		if (canSteer){
			
			// The flip works on a copy, so the steer field keeps the input for the next step.
			float steer = this.steer;
			if ((relativeVelocity.z < 0 && throttle > 0) || (relativeVelocity.z > 0 && throttle < 0)){		//reverse steering when reversing
				steer = -steer;
			}
			
			// Radius grows with steer. At steer 0 it is 3 / sin 90° = 3. At steer 1 it is 3 / sin
			// 60° ≈ 3.46.
			float turnRadius = 3f / Mathf.Sin((90 - (steer * 30)) * Mathf.Deg2Rad);
			float minMaxTurn = EvaluateSpeedToTurn(rb.velocity.magnitude);
			// Turn rate is capped at ±minMaxTurn/10: 1.0 rad/s at high speed and 1.5 rad/s at
			// standstill with the default turns.
			float turnSpeed = Mathf.Clamp(relativeVelocity.z / turnRadius, -minMaxTurn / 10, minMaxTurn / 10);
			
			if (handbrake){
				turnSpeed *= handBrakeAngSlipCoef;
			}
			
			tf.RotateAround(tf.position + tf.right * turnRadius * steer, tf.up, turnSpeed * Mathf.Rad2Deg * Time.deltaTime * steer);
			
			if (initialDragMultiplierX > dragMultiplier.x){			//handbrake slide
				
				float rotationDirection = Mathf.Sign(steer);
				
				if (steer == 0){
					if (rb.angularVelocity.y < 1){
						rotationDirection = Random.Range(-1f, 1f);
					}else{
						rotationDirection = rb.angularVelocity.y;
					}
				}
				
				// Slide yaw pivots on the midpoint of the first two front wheels, so frontWheels
				// needs at least two entries. The rate, speed × (1 - speed/topSpeed) × 2 degrees
				// per second, peaks at half of topSpeed.
				tf.RotateAround(tf.TransformPoint((frontWheels[0].localPosition + frontWheels[1].localPosition) * .5f), tf.up, rb.velocity.magnitude * Mathf.Clamp01(1 - rb.velocity.magnitude / topSpeed) * rotationDirection * Time.deltaTime * 2);
			}
		}
	}

	public float Convert_Miles_Per_Hour_To_Meters_Per_Second(float value){
		// 1 mph is 0.44704 m/s, and the method below is its inverse.
		return value * .44704f;
	}

	public float Convert_Meters_Per_Second_To_Miles_Per_Hour(float value){
		return value * 2.2369363f;
	}

	/// <summary>
	/// Mathf.Sign(0) returns 1, so zero counts as positive. A car at rest with forward throttle
	/// takes the accelerate branch, and with reverse throttle takes the brake branch.
	/// </summary>
	public bool HaveTheSameSign(float first, float second){
		return Mathf.Sign(first) == Mathf.Sign(second);
	}

	/// <summary>
	/// Returns maximumTurn (15) at rest, falling linearly to minimumTurn (10) at half of topSpeed
	/// and staying there above it. A quarter of topSpeed gives 12.5.
	/// </summary>
	public float EvaluateSpeedToTurn(float speed){
		
		if (speed > topSpeed / 2){
			return minimumTurn;
		}
		
		float speedIndex = 1 - (speed / (topSpeed / 2));
		return minimumTurn + speedIndex * (maximumTurn - minimumTurn);
	}

	/// <summary>
	/// Gain is 10 at zero power, falling to 1 at normPower 1 and 0.1 at normPower 2. For example,
	/// normPower 0.5 gives 5.5, so low power builds fastest.
	/// </summary>
	public float EvaluateNormPower(float normPower){
		
		if (normPower < 1){
			return 10 - normPower * 9;
		}
		
		return 1.9f - normPower * .9f;
	}

	public float GetGearState(){
		
		Vector3 relativeVelocity = tf.InverseTransformDirection(rb.velocity);
		float lowLimit = (currentGear == 0) ? 0 : gearSpeeds[currentGear - 1];
		return (relativeVelocity.z - lowLimit) / gearSpeeds[(int)(currentGear - lowLimit)] * (1 - currentGear * .1f) + currentGear * .1f;
	}

	public void startFreezeMode(){
		
		if (turboActive){
			sndBoost.Stop();
			sndBoost.PlayOneShot(snd_ThrustPowerdown);
		}
		
		cFreezeMode = 999999;
	}

	public void stopFreezeMode(){
		cFreezeMode = 0;
	}

	public void OnTriggerEnter(Collider col){
		
		// This is a debug switch that makes any FinishBox touch count as a full lap.
		if (g.dbFinish){
			pcPathsMetCurLap = 999;
		}
		
		if (col.name == "FinishBox"){
			
			if (g.totalLaps > 1){
				
				// Crossing the finish box without having met over half the points is ignored,
				// which stops back-and-forth crossings from counting laps.
				if (pcPathsMetCurLap > Game.paths.points.length / 2){		//must have driven at least half the track
					newLap();
				}
				
				if (isPlayer){
					g.setLap(pCurLap);
				}
				
			}else if (isPlayer){
				
				if (g.mode == "race"){
					finishLine();
				}
				
			}else{
				enemyIsFinished = true;
			}
		}
		
		if (RuntimeServices.ToBool(g.multiplayerMode) && isPlayer && isActive){		//capture the flag triggers
			
			// Only the active player in multiplayer can grab the enemy flag or capture at its own
			// base trigger.
			if (col.name == "flag-" + enemyTeamName){
				StartCoroutine_Auto(grabFlag((Flag)col.gameObject.GetComponent(typeof(Flag))));
			}else if (col.name == "baseTrig-" + teamName){
				StartCoroutine_Auto(captureFlag(col.gameObject.transform.parent.gameObject));
			}
		}
	}

	public IEnumerator grabFlag(Flag flag){
		
		// Polls every 0.2 s until battle mode, so an early touch is honoured later.
		while (g.mode != "battle"){
			print("IGNORING grabFlag() until mode==battle");
			yield return new WaitForSeconds(.2f);
		}
		
		if (flag.attachedToBase){
			yield break;
		}
		
		if (!flagAttached){
			print("i have no flag attached, therefore i am grabbing " + enemyTeamName);
			flag.attachTo(g.car);
			flagAttached = flag;
			gameObject.SendMessage("flagGrab");
		}
	}

	public IEnumerator captureFlag(GameObject @base){
		
		while (g.mode != "battle"){
			print("IGNORING captureFlag() until mode==battle");
			yield return new WaitForSeconds(.2f);
		}
		
		if (flagAttached){
			print(teamName + " i do have a flag attached, therefore i am claiming " + enemyTeamName);
			flagAttached.attachTo(@base);
			flagAttached = null;
			gameObject.SendMessage("flagWon");
		}
	}

	public void newLap(){
		
		pCurLap++;
		pcPathsMetCurLap = 0;
		pCurPathNum = 0;
		
		print(gameObject + ": newLap: " + pCurLap);
		
		if (isPlayer){
			if (pCurLap > g.totalLaps){
				finishLine();
			}
		}else if (pCurLap > g.totalLaps){
			enemyIsFinished = true;
		}
	}

	public void finishLine(){
		
		print("finishLine()");
		// 999999 is never counted down here. Only stopFreezeMode clears it.
		cFreezeMode = 999999;
		g.StartCoroutine_Auto(g.setMode("finish"));
	}

	public void updatePathPos(){
		
		if (Game.paths == null){
			return;
		}
		
		UnityScript.Lang.Array points = Game.paths.points;
		int newPathNum = getPathNum();
		
		if (pCurPathNum != newPathNum){
			
			// The goal is set 5 points ahead of the previous point. With 40 points and point 37,
			// it becomes 42, which wraps to 2 on multi-lap races and stops at 39 on single-lap
			// ones.
			pGoalPathNum = pCurPathNum + 5;			//aim a few points ahead
			
			if (pGoalPathNum >= points.length){
				if (g.totalLaps > 1){
					pGoalPathNum -= points.length;
				}else{
					pGoalPathNum = points.length - 1;
				}
			}
			
			// Only forward steps count. newLap needs more than half the track's points.
			if (newPathNum > pCurPathNum){
				pcPathsMetCurLap++;
			}
		}
		
		pCurPathNum = newPathNum;
	}

	public int getPathNum(){
		
		int pathNum = pCurPathNum;
		
		// The point advances at most one per call, once the car is closer to the next point than
		// to the current one.
		if (pathNum + 1 < Game.paths.points.length){
			
			float distCur = Vector3.Distance(tf.position, (Game.paths.points[pathNum] as Point).position);
			float distNext = Vector3.Distance(tf.position, (Game.paths.points[pathNum + 1] as Point).position);
			
			// More than 300 units from the current point sends the car back to the track.
			if (distCur > maxDistToTrack){			//too far off the track
				resetToTrack();
				return pCurPathNum;
			}
			
			if (distCur > distNext){
				pathNum++;
			}
			
		}else if (g.totalLaps > 1){
			pathNum = 0;
		}else{
			pathNum = Game.paths.points.length - 1;
		}
		
		return pathNum;
	}

	public void assignLevel(int xp){
		
		print("assignLevel for XP:" + xp);
		curXP = xp;
		curLevel = Game.calcLevel(xp);
		print("Result:" + curLevel);
	}

	public void Main(){
		
		// This sizes wheels for SetupWheelColliders and fetches the sound controller used by the
		// skid code.
		wheels = new Wheel[frontWheels.Length + rearWheels.Length];
		sound = (SoundController)transform.GetComponent(typeof(SoundController));
	}

	#endregion

}
