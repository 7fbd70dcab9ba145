// Driving, weapons, health, the chase camera, hazards and props, skids and wakes.
using System.Linq;
using UnityEngine;
using Xunit;

public class CarTests
{
	/// <summary>
	/// Steps the engine n frames of dt seconds each, Support.Dt unless given; tests that pass 0.2
	/// cover several seconds of game time in few frames.
	/// </summary>
	static void Run(int n, float dt = Support.Dt) => EngineHost.Run(n, dt);
	/// <summary>
	/// The i-th path point, indexed from 0, cast to Point; the race tests place and number cars by
	/// these indices.
	/// </summary>
	static Point P(int i) => (Point)Game.paths.points[i];
	/// <summary>
	/// Counts every Transform whose object has exactly this name, so spawned copies are matched by
	/// the "(Clone)" suffix the tests spell out, as in "Detonator(Clone)".
	/// </summary>
	static int Count(string name) => Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == name);
	static Rocket[] Rockets() => (Rocket[])Object.FindObjectsOfType(typeof(Rocket));
	/// <summary>
	/// Visibility of the car's health bar is read from the renderer of its HealthBar/HealthGreen
	/// child; on a car without those children the Find chain yields null and this throws.
	/// </summary>
	static bool BarShown(Car c) => c.tf.Find("HealthBar").Find("HealthGreen").renderer.enabled;
	/// <summary>
	/// Finds the first AudioSource under the car that has played the clip or currently holds it;
	/// x?.name lets sources with no clip be skipped, and First fails the test if none matches.
	/// </summary>
	static AudioSource Source(Car c, string clip) => c.GetComponentsInChildren(typeof(AudioSource)).Cast<AudioSource>().First(a => a.played.Concat(new[] { a.clip }).Any(x => x?.name == clip));
	/// <summary>
	/// Passes when the points are closer than tol (0.05 by default); the failure message uses
	/// Vector3.ToString, which prints one decimal, so two points a few hundredths apart can print
	/// alike.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual, float tol = 0.05f) => Assert.True(Vector3.Distance(expected, actual) < tol, expected + " != " + actual);

	/// <summary>
	/// Run with StartCoroutine, this yields one frame and only then calls act, so the action takes
	/// place inside a frame's coroutine step rather than from test code between frames.
	/// </summary>
	static System.Collections.IEnumerator InFrame(System.Action act)
	{
		yield return null;
		act();
	}

	/// <summary>
	/// Clones the arena car prefab's Car at the given pose and clears isPlayer, giving a second car
	/// that is not the player's.
	/// </summary>
	static Car Ai(Vector3 pos, Quaternion rot)
	{
		Car c = (Car)Object.Instantiate(ArenaLevel.CarPrefab().GetComponent(typeof(Car)), pos, rot);
		c.isPlayer = false;
		return c;
	}

	/// <summary>
	/// Worked numbers: 200 frames of full throttle reach 9–10 along z with the meter at z −2.25; 50
	/// frames of shift move the meter to about −0.78 at 12–13 speed; 50 frames after release it has
	/// only dropped back to about −1.02, so refilling is slower than burning.
	/// </summary>
	[Fact]
	public void ThrottleDrivesTheCarAndShiftBurnsTurboJuiceOnTheMeter()
	{
		Car c = Support.Arena().car;
		Transform meter = c.turboMeter.transform;
		// Axis values stay as set until changed, so the throttle is held through every following
		// frame.
		EngineHost.SetAxis("Vertical", 1);
		Run(200);
		Assert.True(c.tf.position.z > -30);
		Assert.InRange(c.rb.velocity.z, 9, 10);
		Assert.Equal(-2.25f, meter.localPosition.z, 2);
		// A pressed key counts as down for the next frame only and as held until it is released.
		EngineHost.Press(KeyCode.LeftShift);
		Run(50);
		Assert.True(c.turboActive);
		Assert.InRange(c.rb.velocity.z, 12, 13);
		Assert.InRange(meter.localPosition.z, -0.8f, -0.75f);
		EngineHost.Release(KeyCode.LeftShift);
		Run(50);
		Assert.False(c.turboActive);
		Assert.InRange(meter.localPosition.z, -1.05f, -1f);
	}

	/// <summary>
	/// After 100 frames forward, 25 frames of −1 slow the car to 1–5 without reversing it, so the
	/// axis brakes first; 100 more frames take it below −6 along z while forward.z stays above
	/// 0.99, so it backs up instead of turning around.
	/// </summary>
	[Fact]
	public void ReverseAxisBrakesThenBacksUp()
	{
		Car c = Support.Arena().car;
		EngineHost.SetAxis("Vertical", 1);
		Run(100);
		EngineHost.SetAxis("Vertical", -1);
		Run(25);
		Assert.InRange(c.rb.velocity.z, 1, 5);
		Run(100);
		Assert.True(c.rb.velocity.z < -6 && c.tf.forward.z > 0.99f);
	}

	/// <summary>
	/// Worked numbers: with X held the sideways drag multiplier is 1 and both tail lights are on;
	/// 25 frames after release the lights are off and the multiplier is 1.4–1.6; 30 frames later it
	/// is back at 2, so the handbrake halves it and release restores it gradually.
	/// </summary>
	[Fact]
	public void HandbrakeLightsTheTailLightsAndHalvesSidewaysDragUntilEasedBack()
	{
		Car c = Support.Arena().car;
		EngineHost.SetAxis("Vertical", 1);
		EngineHost.Press(KeyCode.X);
		Run(50);
		Assert.True(c.TailLightL.enabled && c.TailLightR.enabled);
		Assert.Equal(1, c.dragMultiplier.x, 3);
		EngineHost.Release(KeyCode.X);
		Run(25);
		Assert.False(c.TailLightL.enabled || c.TailLightR.enabled);
		Assert.InRange(c.dragMultiplier.x, 1.4f, 1.6f);
		Run(30);
		Assert.Equal(2, c.dragMultiplier.x, 3);
	}

	/// <summary>
	/// Space stays held throughout; the first frame gives an upward speed of 29–30, while the check
	/// 100 frames later expects only 9–11, well short of a fresh jump.
	/// </summary>
	[Fact]
	public void SpaceJumpsOnlyWithWheelsDown()
	{
		Car c = Support.Arena().car;
		EngineHost.Press(KeyCode.Space);
		Run(1);
		Assert.InRange(c.rb.velocity.y, 29, 30);
		Run(100);
		Assert.InRange(c.rb.velocity.y, 9, 11);
	}

	/// <summary>
	/// A respawn 200 units away is used while one 50 units away is passed over for the car's start,
	/// which is what "far" means here; a second reset within ten seconds is refused with the
	/// remaining wait shown.
	/// </summary>
	[Theory]
	[InlineData(50f, false)]
	[InlineData(200f, true)]
	public void ResetKeyInMultiplayerSelfDestructsOncePerTenSecondsAndRevivesAtAFarRespawn(float away, bool atRespawn)
	{
		Car c = Support.Arena().car;
		Vector3 start = c.tf.position, here = new Vector3(0, 0.6f, 0), respawn = here + new Vector3(away, 0, 0);
		// An object named respawn1 serves as the respawn point under test.
		new GameObject("respawn1").transform.position = respawn;
		c.tf.position = here;
		// 50 frames of 0.2 s are ten seconds of game time, enough for the first reset to be
		// allowed.
		Run(50, 0.2f);
		EngineHost.Press(KeyCode.R);
		// R is held for one frame and then released, so it counts as down only once.
		Run(1);
		EngineHost.Release(KeyCode.R);
		Assert.False(c.isActive);
		Assert.Contains("netExplode", PhotonNetwork.sentRPCs);
		Run(50);
		Assert.True(c.isActive);
		Near(atRespawn ? respawn : start, c.tf.position, 0.2f);
		EngineHost.Press(KeyCode.R);
		Run(1);
		Assert.True(c.isActive);
		Assert.Contains("[You cannot Reset for 9 seconds]", GameObject.FindGameObjectsWithTag("informTxt").Select(t => ((TextMesh)t.GetComponent(typeof(TextMesh))).text));
	}

	/// <summary>
	/// Placed just above path point 6, the car is reset to 2 units above path point 1.
	/// </summary>
	[Fact]
	public void ResetKeyOfflinePutsTheCarBackOnTheTrack()
	{
		Car c = Support.OfflineRace().car;
		c.tf.position = P(6).position + Vector3.up;
		Run(1);
		EngineHost.Press(KeyCode.R);
		Run(1);
		Near(P(1).position + new Vector3(0, 2, 0), c.tf.position);
	}

	/// <summary>
	/// Worked timing: on its side with throttle, the car is still tipped after 30 frames and is
	/// back upright at its start after 32; upside down with yaw 30 and no throttle it stays so
	/// through 245 frames and is righted within 10 more, keeping yaw 30.
	/// </summary>
	[Fact]
	public void StuckCarIsResetAndFlippedCarRightedAfterFiveSeconds()
	{
		Car c = Support.Arena().car;
		Vector3 start = c.tf.position;
		c.tf.position += new Vector3(5, 0.5f, 5);
		c.tf.rotation = Quaternion.Euler(0, 0, 90);
		c.pcPathsMetCurLap = 4;
		EngineHost.SetAxis("Vertical", 1);
		Run(30);
		Assert.True(c.tf.up.y < 0.1f);
		Run(2);
		Near(start, c.tf.position, 0.2f);
		Assert.True(c.tf.up.y > 0.99f);
		EngineHost.SetAxis("Vertical", 0);
		c.tf.rotation = Quaternion.Euler(0, 30, 180);
		Run(245);
		Assert.True(c.tf.up.y < -0.99f);
		Run(10);
		Assert.True(c.tf.up.y > 0.99f);
		Assert.Equal(30, c.tf.eulerAngles.y, 1);
	}

	/// <summary>
	/// With the button held, 60 frames give 3 rockets at speed 200 heading mostly along +z and one
	/// netShowFire per rocket; moving the mouse left adds a fourth heading −x within 25 frames, and
	/// releasing the button stops further shots.
	/// </summary>
	[Fact]
	public void LeftButtonFiresRocketsAtTheGunsRateTowardTheMouse()
	{
		Game g = Support.Arena();
		// 400, 300 is the middle of the default 800 by 600 screen, so the aim is straight ahead.
		EngineHost.MousePosition = new Vector3(400, 300, 0);
		EngineHost.SetMouseButton(0, true);
		Run(60);
		Assert.Equal(3, Rockets().Length);
		Assert.All(Rockets(), r => Assert.True(r.rigidbody.velocity.z > 190 && Mathf.Abs(r.rigidbody.velocity.magnitude - 200) < 0.01f));
		Assert.Equal(3, PhotonNetwork.sentRPCs.Count(s => s == "netShowFire"));
		// x 0 is the left edge of the screen, which swings the aim toward −x.
		EngineHost.MousePosition = new Vector3(0, 300, 0);
		Run(25);
		Assert.Equal(4, Rockets().Length);
		Assert.Single(Rockets(), r => r.rigidbody.velocity.x < -100);
		EngineHost.SetMouseButton(0, false);
		Run(60);
		Assert.Equal(4, Rockets().Length);
	}

	/// <summary>
	/// Placed at path point 3 the computer car fires, at points 2 and 11 it does not; its aim point
	/// lies within 4 units of the player car exactly when it fires.
	/// </summary>
	[Theory]
	[InlineData(2, false)]
	[InlineData(3, true)]
	[InlineData(11, false)]
	public void AiGunLeadsThePlayerWhenTwoToNinePathPointsApart(int at, bool fires)
	{
		Game g = Support.OfflineRace();
		Car ai = Ai(P(at).position + Vector3.up, P(at).rotation);
		ai.pCurPathNum = at;
		Run(1);
		Assert.Equal(fires, ai.gun.isFiring);
		Assert.Equal(fires, Vector3.Distance(ai.gun.aimPos, g.car.tf.position) < 4);
	}

	/// <summary>
	/// The rocket appears one unit to the victim's right; a player rocket takes 13–16 health from
	/// the computer car, while a computer rocket takes only 0.4–0.8 from the player offline, about
	/// a tenth; ten frames after the burst the rocket's light is down to 0.6–0.7.
	/// </summary>
	[Theory]
	[InlineData(true, 13f, 16f)]
	[InlineData(false, 0.4f, 0.8f)]
	public void RocketSplashHurtsTheOtherSideAndThePlayerOfflineByATenth(bool byPlayer, float lo, float hi)
	{
		Game g = Support.OfflineRace();
		// The victim is the car the rocket is fired at: the computer car when the player shoots,
		// otherwise the player's car.
		Car ai = Ai(P(4).position + Vector3.up, P(4).rotation), victim = byPlayer ? ai : g.car;
		Rigidbody r = null;
		g.StartCoroutine(InFrame(() =>
		{
			r = (Rigidbody)Object.Instantiate(((GameObject)Resources.Load("Rocket_" + Game.title)).GetComponent(typeof(Rigidbody)), victim.tf.position + victim.tf.right, Quaternion.identity);
			// Gravity is off so the rocket does not fall away from the victim before it bursts.
			r.useGravity = false;
			Rocket rk = (Rocket)r.GetComponent(typeof(Rocket));
			rk.StartCoroutine(rk.fire(byPlayer ? g.car : ai));
		}));
		// r stays null until the InFrame action has run, so it must not be read before these
		// frames.
		Run(2);
		Assert.InRange(100 - victim.health, lo, hi);
		Assert.Equal(1, Count("Detonator(Clone)"));
		Run(10);
		Assert.InRange(r.light.intensity, 0.6f, 0.7f);
	}

	/// <summary>
	/// The target sits 400 units to the side, and disabling its Car after one frame keeps it from
	/// driving; the rocket starts 11 units behind it moving +z at 20, and the burst lands 0–3 units
	/// past the target's z, not at first contact.
	/// </summary>
	[Fact]
	public void PlayersLockedRocketBurstsAsItStartsPassingTheEnemy()
	{
		Game g = Support.OfflineRace();
		Car ai = Ai(g.car.tf.position + new Vector3(400, 0, 0), Quaternion.identity);
		Run(1);
		ai.enabled = false;
		Rigidbody r = null;
		g.StartCoroutine(InFrame(() =>
		{
			r = (Rigidbody)Object.Instantiate(((GameObject)Resources.Load("Rocket_" + Game.title)).GetComponent(typeof(Rigidbody)), ai.tf.position + new Vector3(0, 2, -11), Quaternion.identity);
			r.useGravity = false;
			Rocket rk = (Rocket)r.GetComponent(typeof(Rocket));
			rk.StartCoroutine(rk.fire(g.car));
			// The velocity is set after fire has been started, so the rocket begins at 20 along
			// +z.
			r.velocity = new Vector3(0, 0, 20);
		}));
		Run(60);
		Transform burst = GameObject.Find("Detonator(Clone)").transform;
		Assert.InRange(burst.position.z - ai.tf.position.z, 0, 3);
		Assert.True(ai.health < 100);
	}

	/// <summary>
	/// The shown shot bursts between frames 12 and 15 beyond the target, yet the target keeps full
	/// health and no netDoDamage is sent, so it is only a picture of the shot.
	/// </summary>
	[Fact]
	public void ShowFireSendsAHarmlessRocketThatBurstsAtItsTarget()
	{
		Game g = Support.Arena();
		Car ai = Ai(new Vector3(0, 0.6f, -18), Quaternion.identity);
		ai.teamName = "red";
		Run(1);
		g.StartCoroutine(InFrame(() => g.car.gun.showFire(ai)));
		Run(12);
		Assert.Equal(0, Count("Detonator(Clone)"));
		Run(3);
		Assert.Equal(1, Count("Detonator(Clone)"));
		Assert.True(Rockets()[0].transform.position.z > ai.tf.position.z);
		Assert.Equal(100, ai.health);
		Assert.DoesNotContain("netDoDamage", PhotonNetwork.sentRPCs);
	}

	/// <summary>
	/// The car first grabs the red flag by standing on its home, then holds K for damage; the flag
	/// returns home on the explosion, and the car revives at its start with full health after about
	/// 50 frames.
	/// </summary>
	[Fact]
	public void DamageShowsTheBarAndZeroHealthExplodesDropsTheFlagAndRevivesAtTheStart()
	{
		Game g = Support.Arena();
		Car c = g.car;
		Vector3 start = c.tf.position, home = g.flagRed.transform.position;
		c.tf.position = home;
		Run(1);
		c.tf.position = new Vector3(0, 0.6f, 0);
		EngineHost.Press(KeyCode.K);
		Run(20);
		Assert.True(BarShown(c));
		Assert.Equal(c.health / 100, c.tf.Find("HealthBar").Find("HealthGreen").localScale.y, 2);
		Assert.Equal(c, g.flagRed.ownerCar);
		// Stepping single frames stops on the frame the car goes inactive, so the checks below see
		// the explosion's first frame.
		for (int i = 0; i < 200 && c.isActive; i++) Run(1);
		EngineHost.Release(KeyCode.K);
		Assert.False(BarShown(c) || c.gun.gameObject.active);
		Assert.Equal(4, Count("BlastTire(Clone)"));
		Assert.Null(g.flagRed.ownerCar);
		Near(home, g.flagRed.transform.position);
		Run(40);
		Assert.False(c.isActive);
		Run(10);
		Assert.True(c.isActive && c.gun.gameObject.active && c.health == 100 && !BarShown(c));
		Near(start, c.tf.position, 0.2f);
	}

	/// <summary>
	/// Renaming HealthBar on the prefab leaves the clone with no health bar to find.
	/// </summary>
	[Fact]
	public void CarWithoutAHealthBarStillExplodesAtZeroHealth()
	{
		Support.OfflineRace();
		GameObject prefab = ArenaLevel.CarPrefab();
		prefab.transform.Find("HealthBar").name = "Sign";
		Car c = (Car)Object.Instantiate(prefab.GetComponent(typeof(Car)), P(4).position + Vector3.up, P(4).rotation);
		c.isPlayer = false;
		Run(1);
		// Taking all 100 from full health makes the car inactive at once, with no frame run.
		c.addHealth(-100);
		Assert.False(c.isActive);
	}

	/// <summary>
	/// Worked numbers: one frame touching the grinder leaves 90.14 health and one crash sound; the
	/// bar is still shown 39 frames later and hidden on the next, at 95.74, so 5.6 points have come
	/// back by then.
	/// </summary>
	[Fact]
	public void GrinderHurtsATouchingCarWithACrashSoundAndTheBarHidesAsHealthRegenerates()
	{
		Car c = Support.Arena().car;
		GameObject grinder = new GameObject("Grinder");
		grinder.AddComponent(typeof(BoxCollider));
		grinder.AddComponent(typeof(Grinder));
		grinder.transform.position = c.tf.position + new Vector3(1.2f, 0, 0);
		Run(1);
		Assert.Equal(90.14f, c.health, 2);
		Assert.Single(Source(c, "crash").played);
		Run(39);
		Assert.True(BarShown(c));
		Run(1);
		Assert.False(BarShown(c));
		Assert.Equal(95.74f, c.health, 2);
	}

	/// <summary>
	/// Worked sequence: in 70 frames the sinking car is hurt and one Explosion appears; a shot then
	/// adds a Detonator and a second Splash; 53 frames later the car is out with a second Explosion
	/// and no BlastTires, fog ends at 80 and the water is turned 180 on z until the revive 40
	/// frames on.
	/// </summary>
	[Fact]
	public void SunkCarSplashesOnceFiresRocketsThatBurstAndDrownsWithoutLosingTiresAsTheCameraDivesIntoFog()
	{
		Game g = Support.Arena();
		Car c = g.car;
		// The game's water is a fresh object named water, so its rotation can be checked later.
		g.water = new GameObject("water");
		// The ground drops 30 units, leaving nothing under the car.
		GameObject.Find("Ground").transform.position = new Vector3(0, -30, 0);
		Run(70);
		Assert.True(c.health < 100 && BarShown(c));
		Assert.Equal(1, Count("Explosion(Clone)"));
		EngineHost.SetMouseButton(0, true);
		Run(2);
		EngineHost.SetMouseButton(0, false);
		Assert.Equal(1, Count("Detonator(Clone)"));
		Assert.Equal(2, Count("Splash(Clone)"));
		Run(53);
		Assert.False(c.isActive);
		Assert.Equal(0, Count("BlastTire(Clone)"));
		Assert.Equal(2, Count("Explosion(Clone)"));
		Assert.Contains("netExplode", PhotonNetwork.sentRPCs);
		Assert.Equal(80, RenderSettings.fogEndDistance);
		Assert.Equal(180, g.water.transform.eulerAngles.z, 1);
		Run(40);
		Assert.True(c.isActive);
		Assert.Equal(300, RenderSettings.fogEndDistance);
		Assert.Equal(0, g.water.transform.eulerAngles.z, 1);
	}

	/// <summary>
	/// The camera starts 1 unit up and 7.5 behind the car; turbo widens the field of view past 61,
	/// panning the gun to the right with the right button turns the camera with it, and releasing
	/// the button brings it back to face +z within 2 frames.
	/// </summary>
	[Fact]
	public void CameraChasesTheCarWidensOnTurboAndFollowsThePannedGun()
	{
		Car c = Support.Arena().car;
		Transform cam = Camera.main.transform;
		Near(c.tf.position + new Vector3(0, 1, -7.5f), cam.position);
		EngineHost.SetAxis("Vertical", 1);
		EngineHost.Press(KeyCode.LeftShift);
		Run(50);
		Assert.True(Camera.main.fieldOfView > 61);
		EngineHost.SetMouseButton(1, true);
		EngineHost.SetAxis("Mouse X", 1);
		Run(30);
		Assert.True(c.gun.isPanning && c.gun.tf.forward.x > 0.8f);
		Near(c.gun.tf.forward, cam.forward, 0.1f);
		EngineHost.SetMouseButton(1, false);
		Run(2);
		Assert.True(cam.forward.z > 0.9f);
	}

	/// <summary>
	/// Pan points sit at x 10, 20 and 30; each 28 frames of 0.2 s (5.6 s) leave the camera short of
	/// the next point and 2 more (6 s) reach it, in the order 2, 3 and back to 1.
	/// </summary>
	[Fact]
	public void PanIntroCyclesThroughTheCamPanPointsEverySixSeconds()
	{
		Game g = Support.Arena();
		for (int i = 1; i <= 3; i++) new GameObject("CamPan" + i).transform.position = new Vector3(i * 10, 20, 0);
		g.mode = "pan";
		CarCam cc = (CarCam)new GameObject().AddComponent(typeof(CarCam));
		// The camera is kept off for the first frame and only switched on after its target is
		// cleared, so it runs with no car to chase.
		cc.enabled = false;
		Run(1);
		cc.target = null;
		cc.enabled = true;
		Transform pan = cc.transform;
		Run(1);
		Near(new Vector3(10, 20, 0), pan.position, 0.5f);
		foreach (int i in new[] { 2, 3, 1 })
		{
			Run(28, 0.2f);
			// Precision 0 compares x rounded to whole units.
			Assert.NotEqual(i * 10, pan.position.x, 0);
			Run(2, 0.2f);
			Near(new Vector3(i * 10, 20, 0), pan.position, 0.5f);
		}
	}

	/// <summary>
	/// Worked positions: carried, the flag sits at the fixed offset (−0.24, 1.11, 1.94) in the
	/// car's frame with its carried material; at the blue base trigger it is put at (−4, 1, −60)
	/// with its default material and the camera moves to (−130, 30, −60) looking along +x.
	/// </summary>
	[Fact]
	public void GrabbedFlagRidesItsCarrierAndStandsOnTheOwnBaseWhenCapturedWithTheCameraThere()
	{
		Game g = Support.Arena();
		Car c = g.car;
		Flag red = g.flagRed;
		c.tf.position = red.transform.position;
		Run(1);
		c.tf.position = new Vector3(0, 0.6f, 0);
		c.tf.rotation = Quaternion.Euler(0, 90, 0);
		Run(2);
		Near(c.tf.TransformPoint(new Vector3(-0.2407185f, 1.113588f, 1.941305f)), red.transform.position);
		Assert.Same(red.carriedMaterial, red.renderer.sharedMaterial);
		c.tf.position = GameObject.Find("baseTrig-blue").transform.position;
		Run(2);
		Near(new Vector3(-4, 1, -60), red.transform.position);
		Assert.True(red.attachedToBase && red.ownerCar == null);
		Assert.Same(red.defaultMaterial, red.renderer.sharedMaterial);
		Assert.Equal("flagCaptured", g.mode);
		Near(new Vector3(-130, 30, -60), Camera.main.transform.position);
		Assert.True(Camera.main.transform.forward.x > 0.9f);
	}

	/// <summary>
	/// One red flag and a reset show the red base's fireworks with one sound and the camera at
	/// (−130, 30, 60); 51 frames of 0.2 s (10.2 s) later they are hidden again.
	/// </summary>
	[Fact]
	public void WinnersFireworksShowWithASoundOnAResetAndHideAfterTheCountdown()
	{
		Game g = Support.Arena();
		FinishBox fb = (FinishBox)GameObject.Find("BaseTeam-red").transform.Find("Fireworks").GetComponent(typeof(FinishBox));
		Assert.False(fb.ps1.active || fb.ps4.active);
		g.teamRedFlags = 1;
		g.resetBattle();
		Run(1);
		Assert.True(fb.ps1.active && fb.ps4.active);
		Assert.Single(fb.audio.played);
		Near(new Vector3(-130, 30, 60), Camera.main.transform.position);
		Run(51, 0.2f);
		Assert.False(fb.ps1.active || fb.ps4.active);
	}

	/// <summary>
	/// Both sideways speeds make smoke within 5 frames, but only 40 leaves skid marks near the car
	/// and raises the skid sound above 0.5, so the mark threshold lies between 25 and 40.
	/// </summary>
	[Theory]
	[InlineData(25f, false)]
	[InlineData(40f, true)]
	public void SlidingWheelsSmokeAndPastTheMarkThresholdLeaveSkidMarksWithSound(float slide, bool marks)
	{
		Car c = Support.Arena().car;
		Skidmarks sk = (Skidmarks)Object.FindObjectOfType(typeof(Skidmarks));
		c.rb.velocity = new Vector3(slide, 0, 0);
		Run(5);
		Assert.True(((ParticleEmitter)sk.GetComponentInChildren(typeof(ParticleEmitter))).particleCount > 0);
		Mesh m = ((MeshFilter)sk.GetComponent(typeof(MeshFilter))).mesh;
		Assert.Equal(marks, m.triangles.Length > 0 && Vector3.Distance(m.bounds.center, c.tf.position) < 3);
		Assert.Equal(marks, Source(c, "skid").volume > 0.5f);
	}

	[Fact]
	public void MovingBoatDropsWideningFadingWakeSegmentsAndThrowsSpray()
	{
		Game g = Support.Arena();
		g.water = new GameObject("water");
		g.water.transform.position = Vector3.up;
		// A boat is built from the car prefab with left and right spray emitters, a proxy collider
		// and a Wake prefab carrying WakeSeg.
		GameObject prefab = ArenaLevel.CarPrefab(), wake = ArenaLevel.Shape("Wake", null, Vector3.zero);
		foreach (string n in new[] { "wakeSprayL", "wakeSprayR" }) ArenaLevel.Node(n, prefab.transform, Vector3.zero).AddComponent(typeof(ParticleEmitter));
		ArenaLevel.Node("proxy", prefab.transform, Vector3.zero).AddComponent(typeof(BoxCollider));
		Car boat = (Car)prefab.GetComponent(typeof(Car));
		boat.type = "boat";
		boat.isPlayer = false;
		boat.wakeSeg = (WakeSeg)wake.AddComponent(typeof(WakeSeg));
		EngineHost.MarkPrefab(wake);
		EngineHost.MarkPrefab(prefab);
		boat = (Car)Object.Instantiate(boat, new Vector3(30, 0.5f, 0), Quaternion.identity);
		Run(1);
		boat.rb.velocity = new Vector3(0, 0, 30);
		Run(15);
		// Sorting by z puts the earliest segment first, since the boat moves toward +z and drops
		// the older ones behind it.
		WakeSeg[] segs = ((WakeSeg[])Object.FindObjectsOfType(typeof(WakeSeg))).OrderBy(w => w.transform.position.z).ToArray();
		Assert.InRange(segs.Length, 2, 3);
		// With the water at y 1, every segment floats 0.2 above it.
		Assert.All(segs, w => Assert.Equal(1.2f, w.transform.position.y, 3));
		// The oldest segment has widened to 1.45 and faded to alpha 0.85 within 15 frames.
		Assert.Equal(1.45f, segs[0].transform.localScale.x, 2);
		Assert.Equal(0.85f, segs[0].renderer.material.color.a, 2);
		ParticleEmitter right = boat.tf.Find("wakeSprayR").particleEmitter, left = boat.tf.Find("wakeSprayL").particleEmitter;
		Assert.True(right.localVelocity.x > 1 && left.localVelocity.x < -1);
		Assert.InRange(right.minSize, 0.6f, 1f);
		Run(100);
		// After 100 more frames that oldest segment is gone while newer copies keep appearing.
		Assert.True(segs[0] == null && Count("Wake(Clone)") > 2);
	}
	/// <summary>
	/// A body 3 units below a 50 by 1 by 50 water box on layer 19, with gravity off, is moving
	/// upward and has risen within 5 frames.
	/// </summary>
	[Fact]
	public void FloatPushesABodyBelowTheSurfaceUpTowardIt()
	{
		Support.Reset();
		GameObject water = new GameObject("water");
		water.layer = 19;
		((BoxCollider)water.AddComponent(typeof(BoxCollider))).size = new Vector3(50, 1, 50);
		GameObject body = new GameObject("Buoy");
		body.transform.position = new Vector3(0, -3, 0);
		Rigidbody rb = (Rigidbody)body.AddComponent(typeof(Rigidbody));
		rb.useGravity = false;
		body.AddComponent(typeof(Float));
		Run(5);
		Assert.True(rb.velocity.y > 0 && body.transform.position.y > -3);
	}
}
