// The engine's part for the start: builds, from plain GameObjects and components, the objects that the
// game's scripts look up in an arena level of the default title. No art: blank placeholders, textures
// with a width and height.
using UnityEngine;

/// <summary>
/// Each call makes a fresh set of scene objects, and Program's level loader calls Build for
/// whatever level is loaded, so every level name gives this same arena.
/// </summary>
public static class ArenaLevel
{
	// The level names by build index: below Game.offsetLevelNum are the splash and the lobby.
	public static readonly string[] Levels = { "Splash", "MainMenu", "Forest", "City", "Suburbs", "Halloween" };

	/// <summary>
	/// Other builders start from this. The game's scripts find several of these objects by the
	/// names given here, e.g. CarNetwork looks up "BaseTeam-red", so a renamed node breaks that
	/// lookup.
	/// </summary>
	public static GameObject Node(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		return go;
	}

	// A placeholder that can be shown and hidden: a renderer with its own material.
	public static GameObject Shape(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = Node(name, parent, localPosition);
		((Renderer)go.AddComponent(typeof(MeshRenderer))).sharedMaterial = new Material();
		return go;
	}

	public static TextMesh Text(string name, Transform parent)
	{
		// The text sits at its parent's origin. Program labels each printed text by its parent's
		// name and its own, e.g. "StatsRedTeam/Kills".
		return (TextMesh)Shape(name, parent, Vector3.zero).AddComponent(typeof(TextMesh));
	}

	/// <summary>
	/// A trigger box is a volume that things pass through, as for the bases and flags. The ground,
	/// rocket and car body use solid boxes.
	/// </summary>
	static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
	{
		BoxCollider box = (BoxCollider)go.AddComponent(typeof(BoxCollider));
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// Returns the same object, so marking can wrap a constructor inline.
	/// </summary>
	static GameObject Prefab(GameObject go)
	{
		EngineHost.MarkPrefab(go);
		return go;
	}

	// The level's objects; the manager's playerPrefabs[0] is the car prefab. Returns the Game.
	public static Game Build()
	{
		// Gun loads the rocket by the title's name, once as it is and once in lower case.
		GameObject rocket = new GameObject("Rocket");
		rocket.AddComponent(typeof(Rigidbody));
		rocket.AddComponent(typeof(Light));
		Box(rocket, new Vector3(0.3f, 0.3f, 1), false);
		Rocket r = (Rocket)rocket.AddComponent(typeof(Rocket));
		// One prefab serves every team's variant of each effect.
		r.detonator = r.detonator_red = r.detonator_blue = Prefab(new GameObject("Detonator"));
		r.smoketrail = r.smoketrailHot = r.smoketrailHot_red = r.smoketrailHot_blue = Prefab(Shape("Smoketrail", null, Vector3.zero));
		r.fx_splash = r.fx_splash2 = Prefab(new GameObject("Splash"));
		// Both names map to the same object.
		EngineHost.RegisterResource("Rocket_" + Game.title, rocket);
		EngineHost.RegisterResource("Rocket_" + Game.title.ToLower(), rocket);
		EngineHost.RegisterResource("BulletFire", new GameObject("BulletFire"));
		// Registers one material per team under the names "car1red" and "car1blue".
		foreach (string team in new[] { "red", "blue" })
			EngineHost.RegisterResource("car1" + team, new Material { name = "car1" + team });

		GameObject ground = new GameObject("Ground");
		// The box is centred at y = -0.5 with height 1, so its top face lies at y = 0.
		ground.transform.position = new Vector3(0, -0.5f, 0);
		Box(ground, new Vector3(2000, 1, 2000), false);

		GameObject camObj = new GameObject("Main Camera");
		// Unity's Camera.main finds the camera by this tag. The HUD texts below are children of
		// the camera.
		camObj.tag = "MainCamera";
		camObj.AddComponent(typeof(Camera));
		camObj.AddComponent(typeof(CarCam));
		Transform cam = camObj.transform;
		Text("clockTxt", cam);
		Text("infoTxt", cam);
		Text("txt_staticInfo", cam);
		// The paused text starts hidden.
		Text("txt_paused", cam).gameObject.active = false;
		Text("txt_rank", cam);
		Shape("screen_bg", cam, Vector3.zero);
		foreach (string stats in new[] { "StatsRedTeam", "StatsBlueTeam" })
		{
			GameObject s = Node(stats, cam, Vector3.zero);
			Text("Kills", s.transform);
			Text("Flags", s.transform);
		}
		GameObject speedometer = Shape("speedometer", cam, Vector3.zero);
		Shape("TurbometerBubbles", Shape("Turbometer", speedometer.transform, Vector3.zero).transform, Vector3.zero);

		foreach (string team in new[] { "red", "blue" })
		{
			// Red's base is at z = 60 and blue's at z = -60.
			float z = team == "red" ? 60 : -60;
			GameObject baseObj = Shape("BaseTeam-" + team, null, new Vector3(0, 0, z));
			GameObject fireworks = Node("Fireworks", baseObj.transform, Vector3.zero);
			fireworks.AddComponent(typeof(AudioSource));
			FinishBox box = (FinishBox)fireworks.AddComponent(typeof(FinishBox));
			box.ps1 = Node("ps1", fireworks.transform, Vector3.zero);
			box.ps2 = Node("ps2", fireworks.transform, Vector3.zero);
			box.ps3 = Node("ps3", fireworks.transform, Vector3.zero);
			box.ps4 = Node("ps4", fireworks.transform, Vector3.zero);
			// The trigger is raised by 1 with a height of 2, so it spans y 0 to 2 above the base.
			Box(Node("baseTrig-" + team, baseObj.transform, new Vector3(0, 1, 0)), new Vector3(6, 2, 6), true);
			// Spawns sit at 0.8 of the base's z. Red spawns at z = 48 turned 180° and blue at z =
			// -48 turned 0°, so both face the centre.
			Node("spawnPos_" + team, null, new Vector3(0, 0.6f, z * 0.8f)).transform.rotation =
				Quaternion.Euler(0, team == "red" ? 180 : 0, 0);

			// Each flag stands 4 units to the side of its own base.
			GameObject flagObj = Shape("flag-" + team, null, new Vector3(4, 1, z));
			flagObj.AddComponent(typeof(InteractiveCloth));
			Box(flagObj, new Vector3(1, 2, 1), true);
			Flag flag = (Flag)flagObj.AddComponent(typeof(Flag));
			flag.defaultMaterial = new Material();
			flag.carriedMaterial = new Material();
			// A captured flag stands on the capturing base, the enemy's flag position mirrored.
			flag.winTransObj = Node("winTrans-" + team, null, new Vector3(-4, 1, -z));
		}

		GameObject photon = new GameObject("Photon");
		// This is the object whose photonView the managers check before announcing a departure.
		photon.AddComponent(typeof(ChatBraretia));

		GameObject gameObj = new GameObject("Game");
		Game game = (Game)gameObj.AddComponent(typeof(Game));
		game.isPlayLevel = true;
		game.speedometer = speedometer;
		// The Game gets the speedometer built above and the "Photon" object.
		game.photon = photon;

		GameObject manager = new GameObject("GameManager");
		GameManagerBraretia gm = (GameManagerBraretia)manager.AddComponent(typeof(GameManagerBraretia));
		// The skin's custom styles carry the names "header" and "headerBig".
		gm.customSkin = new GUISkin { customStyles = new[] { new GUIStyle { name = "header" }, new GUIStyle { name = "headerBig" } } };
		gm.bgResults = new Texture2D(512, 400);
		gm.flagIconRed = new Texture2D(24, 24);
		gm.flagIconBlue = new Texture2D(24, 24);
		gm.playerPrefabs = new[] { CarPrefab().transform };
		return game;
	}

	// The player's car as a prefab: body, gun, lights, health bar, name tag and four wheels.
	public static GameObject CarPrefab()
	{
		GameObject root = new GameObject("Car");
		Rigidbody rb = (Rigidbody)root.AddComponent(typeof(Rigidbody));
		// Every car gets a 1500 kg rigidbody on its root.
		rb.mass = 1500;
		// The body collider is a child, so the Gun tagging the player's colliders leaves the car tagged "Player".
		Box(Node("proxy", root.transform, Vector3.zero), new Vector3(2, 1, 4), false);
		Transform tf = root.transform;

		// The gun sits 1 unit above the car's origin.
		Node("gun", tf, new Vector3(0, 1, 0)).AddComponent(typeof(Gun));
		Shape("proxyVis", tf, Vector3.zero);
		GameObject body = Shape("Body", tf, Vector3.zero);
		((Light)Node("HeadlightL", tf, new Vector3(-0.6f, 0.3f, 2)).AddComponent(typeof(Light))).enabled = false;
		((Light)Node("HeadlightR", tf, new Vector3(0.6f, 0.3f, 2)).AddComponent(typeof(Light))).enabled = false;
		// The green bar is nested inside the health bar, 2 units above the car.
		Shape("HealthGreen", Shape("HealthBar", tf, new Vector3(0, 2, 0)).transform, Vector3.zero);
		Shape("Nametag", tf, new Vector3(0, 2.5f, 0)).AddComponent(typeof(Nametag));

		// Skidmarks.Awake reads the MeshFilter and gives it its own mesh, so the filter must be on
		// the same object. The object is made a prefab below.
		GameObject skid = new GameObject("Skidmarks");
		skid.AddComponent(typeof(MeshFilter));
		skid.AddComponent(typeof(MeshRenderer));
		skid.AddComponent(typeof(Skidmarks));
		// Skidmarks treats this child emitter as the skid smoke.
		Node("SkidSmoke", skid.transform, Vector3.zero).AddComponent(typeof(ParticleEmitter));
		GameObject blastTire = Prefab(new GameObject("BlastTire"));

		// SoundController.Awake adds its two audio sources to the root.
		SoundController sound = (SoundController)root.AddComponent(typeof(SoundController));
		sound.crashSound = new AudioClip { name = "crash" };
		sound.skidSound = new AudioClip { name = "skid" };
		root.AddComponent(typeof(CrashController));
		root.AddComponent(typeof(CarNetwork));
		Car car = (Car)root.AddComponent(typeof(Car));
		car.isPlayer = true;
		car.colorRenderers = new[] { (MeshRenderer)body.renderer };
		car.skidmarks_Dirt = (Skidmarks)Prefab(skid).GetComponent(typeof(Skidmarks));
		car.fx_explode = Prefab(new GameObject("Explosion"));
		// One explosion prefab serves as the splash and spark effects too.
		car.fx_splash = car.fx_spark = car.fx_explode;
		car.BlastTire = (Rigidbody)blastTire.AddComponent(typeof(Rigidbody));
		car.TailLightL = (Light)Node("TailLightL", tf, new Vector3(-0.6f, 0.3f, -2)).AddComponent(typeof(Light));
		car.TailLightR = (Light)Node("TailLightR", tf, new Vector3(0.6f, 0.3f, -2)).AddComponent(typeof(Light));
		car.snd_Explode = new AudioClip { name = "explode" };
		GameObject[] wheels = new GameObject[4];
		string[] names = { "FL", "FR", "BL", "BR" };
		for (int i = 0; i < 4; i++)
		{
			// Even indices go left (x = -0.9) and the first two go front (z = 1.4). For example, i
			// = 2 gives "WheelBL" at (-0.9, -0.3, -1.4).
			wheels[i] = Node("Wheel" + names[i], tf, new Vector3(i % 2 == 0 ? -0.9f : 0.9f, -0.3f, i < 2 ? 1.4f : -1.4f));
			// The tire is flattened to 0.3 across the axle.
			Shape("tire", wheels[i].transform, Vector3.zero).transform.localScale = new Vector3(0.3f, 0.8f, 0.8f);
		}
		car.WheelFL = wheels[0];
		car.WheelFR = wheels[1];
		car.WheelBL = wheels[2];
		car.WheelBR = wheels[3];
		// The front and rear lists reuse wheels 0–1 and 2–3 in the order of names.
		car.frontWheels = new[] { wheels[0].transform, wheels[1].transform };
		car.rearWheels = new[] { wheels[2].transform, wheels[3].transform };
		// The root is marked as a prefab last, after every part has been attached. Build stores
		// its transform as the manager's playerPrefabs[0].
		return Prefab(root);
	}
}
