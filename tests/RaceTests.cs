/*
 * Drives race levels through the engine host and checks the results from the outside. Each test
 * builds a scene with Race, Support.Reset or Support.Arena, then advances frames with
 * EngineHost.Frame or Run and sets keys or the Vertical axis. It then asserts on Game fields, text
 * meshes, car positions and PlayerPrefs. Race installs a LevelLoader callback that runs as the
 * level loads, so the AI cars, finish box and finish screen already exist before Game runs its
 * first two frames. P, Ais and Informs read track-1 path points and tagged objects afresh on each
 * call.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Builds a new Paths for track 1 on every call and casts the chosen element, so the index must
	/// lie inside its points list.
	/// </summary>
	static Point P(int i) => (Point)new Paths(1).points[i];

	/// <summary>
	/// Reads the Car of every object tagged enemy; tests that spawn one AI rely on exactly one
	/// match through Single.
	/// </summary>
	static Car[] Ais() => GameObject.FindGameObjectsWithTag("enemy").Select(e => (Car)e.GetComponent(typeof(Car))).ToArray();

	static TextMesh[] Informs() => GameObject.FindGameObjectsWithTag("informTxt").Select(o => (TextMesh)o.GetComponent(typeof(TextMesh))).ToArray();

	/// <summary>
	/// The key is down during one frame and released during the next, so per-frame key checks see a
	/// single press.
	/// </summary>
	static void Key(KeyCode key)
	{
		EngineHost.Press(key);
		EngineHost.Frame(Support.Dt);
		EngineHost.Release(key);
		EngineHost.Frame(Support.Dt);
	}

	// The offline race on track 1 with a finish screen, a FinishBox at path point finishAt and AI cars,
	// turned by yaw degrees, at the path points aiAt; after its first two frames.
	static Game Race(int finishAt, int totalLaps = 0, float yaw = 0, int unlockLevel = 0, params int[] aiAt)
	{
		Support.Reset();
		PlayerPrefs.SetInt("unlockLevel", unlockLevel);
		EngineHost.LevelLoader = level =>
		{
			// The callback runs for every level load; levels below offsetLevelNum are left as the
			// host builds them.
			if (level < Game.offsetLevelNum) return;
			GameObject prefab = ArenaLevel.CarPrefab();
			// Each AI is lifted 0.6 units above its path point and turned yaw degrees about the
			// vertical from the point's heading; a repeated index spawns two cars in the same
			// spot.
			foreach (int i in aiAt)
				((Car)((GameObject)UnityEngine.Object.Instantiate(prefab, P(i).position + Vector3.up * 0.6f,
					P(i).rotation * Quaternion.Euler(0, yaw, 0))).GetComponent(typeof(Car))).isPlayer = false;
			Game game = ArenaLevel.Build();
			game.dbCar = (Car)prefab.GetComponent(typeof(Car));
			game.totalLaps = totalLaps;
			GameObject pos = new GameObject("dbcarpos");
			pos.transform.position = P(0).position;
			pos.transform.rotation = P(0).rotation;
			GameObject.Find("Ground").transform.position = P(0).position - new Vector3(0, 0.5f, 0);
			ArenaLevel.Node("screen_finish", Camera.main.transform, new Vector3(0, -1, 2));
			GameObject box = new GameObject("FinishBox");
			box.transform.position = P(finishAt).position;
			BoxCollider c = (BoxCollider)box.AddComponent(typeof(BoxCollider));
			// A 4 by 8 by 2 trigger; with finishAt 1 the player, which starts near point 1, is
			// inside it within the first two frames, so the race is already in finish mode.
			c.size = new Vector3(4, 8, 2);
			c.isTrigger = true;
		};
		// The first level past offsetLevelNum is loaded as track 1, and the two frames let Game
		// start and place the player before the Game is returned.
		Application.LoadLevel(Game.offsetLevelNum + 1);
		EngineHost.Run(2, Support.Dt);
		return (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
	}

	[Fact]
	public void OfflineRaceRunsFromTheStartToTheFinishScreen()
	{
		Game g = Race(2);
		Assert.Equal("race", g.mode);
		Assert.Null(g.multiplayerMode);
		// No aiAt is passed here, so every one of the four cars found counts as a player.
		Assert.Equal(4, ((Car[])UnityEngine.Object.FindObjectsOfType(typeof(Car))).Count(c => c.isPlayer));
		Assert.True(Vector3.Distance(g.car.transform.position, P(1).position) < 3);
		// After two 0.02 s frames, minutes and seconds still read zero; only the last two digits
		// may differ.
		Assert.Matches(@"^00:00:\d\d$", g.clockTxt.text);
		Assert.Equal("1st", g.txt_rank.text);

		EngineHost.SetAxis("Vertical", 1);
		// Full throttle in 0.1 s frames, capped at 60 frames (six simulated seconds), so a car
		// that never reaches point 2's box fails the next assertion instead of looping forever.
		for (int i = 0; i < 60 && g.mode != "finish"; i++) EngineHost.Frame(0.1f);
		Assert.Equal("finish", g.mode);
		Transform screen = Camera.main.transform.FindChild("screen_finish");
		// The screen is placed at y -1 under the camera; it is still below zero after 20 frames
		// and between 0.26 and 0.3 after 35, so it rises over time.
		EngineHost.Run(20, Support.Dt);
		Assert.True(screen.localPosition.y < 0);
		EngineHost.Run(15, Support.Dt);
		Assert.InRange(screen.localPosition.y, 0.26f, 0.3f);
		// The car put at dbcarpos, its centre on the ground's top, stays on the ground like the others.
		Assert.All((Car[])UnityEngine.Object.FindObjectsOfType(typeof(Car)), c => Assert.True(c.transform.position.y > P(0).position.y));
	}

	[Fact]
	public void CameraSwingsAheadOfTheCarAfterTheFinish()
	{
		Game g = Race(1);
		Assert.Equal("finish", g.mode);
		EngineHost.Run(100, 0.1f);
		// Camera position in the car's local frame: negative z is behind the car after ten
		// seconds, then beyond the follow distance in front of it 1.5 s later.
		Assert.True(g.car.transform.InverseTransformPoint(g.cam.transform.position).z < 0);
		EngineHost.Run(15, 0.1f);
		Vector3 cam = g.car.transform.InverseTransformPoint(g.cam.transform.position);
		Assert.True(cam.z > g.cam.distance, "camera at " + cam);
	}

	[Theory]
	[InlineData(61.055f, "01:01:07")]
	[InlineData(754.315f, "12:34:33")]
	public void RaceClockShowsMinutesSecondsAndHundredths(float seconds, string clock)
	{
		Game g = Race(20);
		// The whole duration passes in one frame: 754.315 s is 12 minutes and 34 seconds, and the
		// last field shows hundredths, 33 rather than 31 because the race's earlier time is added.
		EngineHost.Frame(seconds);
		Assert.Equal(clock, g.clockTxt.text);
	}

	[Theory]
	[InlineData(new[] { 0 }, "1st")]
	[InlineData(new[] { 0, 8 }, "2nd")]
	[InlineData(new[] { 8, 9 }, "3rd")]
	[InlineData(new[] { 0, 8, 9, 10 }, "4th")]
	public void RankCountsTheAisAheadOnTheTrack(int[] aiAt, string rank)
	{
		// The player sits near point 1, so an AI at point 0 is behind and AIs at 8, 9 and 10 are
		// ahead; the rank is one plus the number ahead (0, 1, 2, 3 give 1st to 4th).
		Game g = Race(20, 0, 0, 0, aiAt);
		EngineHost.Run(12, Support.Dt);
		Assert.Equal(rank, g.txt_rank.text);
	}

	[Fact]
	public void FinishBoxCountsALapOnlyAfterHalfTheTrack()
	{
		// The finish box surrounds the start and the race has two laps.
		Game g = Race(1, 2);
		Assert.Equal(new[] { "Lap 1 of 2" }, Informs().Select(t => t.text));
		Transform car = g.car.transform;
		Vector3 start = car.position;
		foreach (string next in new[] { "Lap 1 of 2", "Final Lap!", null })
		{
			// Moving the car 10 units forward and back takes it out of the trigger and in again,
			// one crossing per pass. The first crossing leaves the message at Lap 1 of 2. After
			// pcPathsMetCurLap is set to 12, the next crossing shows Final Lap! and the third
			// finishes the race.
			car.position = start + car.forward * 10;
			EngineHost.Frame(Support.Dt);
			car.position = start;
			EngineHost.Frame(Support.Dt);
			Assert.Equal(next == null ? "finish" : "race", g.mode);
			if (next != null) Assert.Equal(next, Informs().Last().text);
			g.car.pcPathsMetCurLap = 12;
		}
	}

	[Fact]
	public void PTogglesPauseInTheRaceAndEscapeUnpausesAndLeavesForSplash()
	{
		Game g = Race(20);
		Key(KeyCode.P);
		Assert.True(g.paused);
		Assert.True(GameObject.Find("txt_paused").active);
		// While paused, timeScale is near zero; unpausing sets it to exactly 1.
		Assert.True(Time.timeScale < 0.001f);
		Key(KeyCode.P);
		Assert.False(g.paused);
		Assert.Equal(1, Time.timeScale);

		Key(KeyCode.P);
		// Escape while paused loads Splash and also restores timeScale to 1.
		Key(KeyCode.Escape);
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void PauseAndEscapeOnlyApplyInASoloRaceOutOfFullScreen()
	{
		// Race(1) starts in finish mode, and P does nothing there; in full screen, Escape keeps
		// the race level loaded; in the arena battle, P does nothing.
		Game g = Race(1);
		Key(KeyCode.P);
		Assert.False(g.paused);

		g = Race(20);
		Screen.fullScreen = true;
		Key(KeyCode.Escape);
		Assert.Equal(Game.offsetLevelNum + 1, Application.loadedLevel);

		g = Support.Arena();
		Key(KeyCode.P);
		Assert.Equal("battle", g.mode);
		Assert.False(g.paused);
	}

	[Theory]
	[InlineData(0, true)]
	[InlineData(30, false)]
	public void AiSteersTowardThePathAheadAndBoostsOnlyOnStraights(float yaw, bool boosts)
	{
		// One AI at point 2, turned 0 or 30 degrees off the path heading; the turbo is expected
		// only when it is aligned.
		Race(20, 0, yaw, 0, 2);
		Car ai = Ais().Single();
		Assert.Equal(1, ai.throttle);
		Assert.Equal(boosts, ai.turboActive);
		// The sign of steer must match the side on which the path point five ahead lies, measured
		// in the AI's own frame.
		Assert.Equal(Math.Sign(ai.transform.InverseTransformPoint(P(ai.pCurPathNum + 5).position).x), Math.Sign(ai.steer));
		EngineHost.Run(20, 0.1f);
		Assert.True(ai.pCurPathNum > 2);
	}

	[Theory]
	[InlineData(0, true)]
	[InlineData(2, false)]
	public void AiStopsWhenItCrossesTheFinishOnItsLastLap(int laps, bool stops)
	{
		// The AI and the finish box are both at point 6, so the AI starts inside the trigger. With
		// 0 laps it stops, with throttle 0 and under 1 unit moved in one second; with 2 laps it
		// keeps full throttle.
		Race(6, laps, 0, 0, 6);
		Car ai = Ais().Single();
		Vector3 at = ai.transform.position;
		EngineHost.Run(10, 0.1f);
		Assert.Equal(stops, ai.enemyIsFinished);
		Assert.Equal(stops ? 0 : 1, ai.throttle);
		Assert.Equal(stops, Vector3.Distance(at, ai.transform.position) < 1);
	}

	[Theory]
	[InlineData(0, 8, false)]
	[InlineData(5, 8, true)]
	public void AiFarBehindThePlayerIsPulledForward(int unlockLevel, int playerAt, bool pulled)
	{
		// One AI at the start, and the player is moved to point 8. After only playerAt+2 frames of
		// 0.02 s, the AI is more than 40 units from point 0 only with unlockLevel 5, too far for
		// it to have driven there.
		Game g = Race(20, 0, 0, unlockLevel, 0);
		g.car.transform.position = P(playerAt).position + Vector3.up;
		EngineHost.Run(playerAt + 2, Support.Dt);
		Car ai = Ais().Single();
		Assert.Equal(pulled, Vector3.Distance(ai.transform.position, P(0).position) > 40);
	}

	[Fact]
	public void PathRecordDropsAMarkerEvery12UnitsAndLogsThePointsOnP()
	{
		Support.Reset();
		Transform rec = new GameObject("rec").AddComponent(typeof(PathRecord)).transform;
		// After a frame at the origin, z 13 and 26 are each at least 12 past the previous marker
		// and get one, while 20 is only 7 past 13 and gets none.
		EngineHost.Frame(Support.Dt);
		foreach (float z in new[] { 13f, 20f, 26f })
		{
			rec.position = new Vector3(0, 0, z);
			EngineHost.Frame(Support.Dt);
		}
		GameObject[] marks = ((GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject))).Where(o => o.name == "Sphere").ToArray();
		Assert.Equal(new[] { 13f, 26f }, marks.Select(m => m.transform.position.z));
		Assert.All(marks, m => Assert.False(m.collider.enabled));

		StringWriter log = new StringWriter();
		TextWriter stdout = Console.Out;
		// Console output is captured only around the P press, and the finally block restores it
		// even if the press throws.
		Console.SetOut(log);
		try { Key(KeyCode.P); }
		finally { Console.SetOut(stdout); }
		Assert.Contains("points.Push(new Point( Vector3(0.0, 0.0, 13.0), Quaternion(0.0, 0.0, 0.0, 1.0)));\n" +
			"points.Push(new Point( Vector3(0.0, 0.0, 26.0), Quaternion(0.0, 0.0, 0.0, 1.0)));\n", log.ToString());
	}

	[Theory]
	[InlineData(24, 0, 25)]
	[InlineData(100, 2, 225)]
	public void LevelIsTheRootOfXpOverFiveAndTheNextLevelIsItsFirstXp(int xp, int level, int next)
	{
		// The cases fit level = floor(sqrt(xp) / 5): sqrt(100) = 10 gives 2, sqrt(24) ≈ 4.9 gives
		// 0. The next threshold is ((level + 1) * 5)², so 25 and 225.
		Assert.Equal(level, Game.calcLevel(xp));
		Assert.Equal(next, Game.calcXPNeededForNextLevel(xp));
	}

	[Fact]
	public void FindGameObjectsWithLayerGivesTheActiveObjectsOnItOrNull()
	{
		Support.Reset();
		GameObject a = new GameObject("a") { layer = 20 }, b = new GameObject("b") { layer = 20 };
		new GameObject("c") { layer = 20 }.active = false;
		new GameObject("d");
		// Only the active objects on layer 20 are returned, in creation order: c is inactive and d
		// is on the default layer. An unused layer gives null, not an empty array.
		Assert.Equal(new[] { a, b }, Game.FindGameObjectsWithLayer(20));
		Assert.Null(Game.FindGameObjectsWithLayer(9));
	}

	[Fact]
	public void InformMessagesStackUpwardHoldThenShrinkAndFadeAway()
	{
		Support.Reset();
		// A minimal scene: a main camera with CarCam and an infoTxt text under it, and a Game
		// added directly with no level load.
		GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.AddComponent(typeof(Camera));
		cam.AddComponent(typeof(CarCam));
		ArenaLevel.Text("infoTxt", cam.transform);
		Game g = (Game)new GameObject("Game").AddComponent(typeof(Game));
		EngineHost.Frame(0.05f);
		g.inform("one");
		EngineHost.Frame(0.1f);
		g.inform("two");
		TextMesh one = Informs().Single(t => t.text == "one"), two = Informs().Single(t => t.text == "two");
		float y = g.infoTxt.transform.localPosition.y;
		Assert.Equal(y, one.transform.localPosition.y, 4);
		// The first message sits at infoTxt's height and the next one 0.3 lower.
		Assert.Equal(y - 0.3f, two.transform.localPosition.y, 4);

		// After about two more seconds, the older message has shrunk below scale 0.8 and faded,
		// while the newer one still has scale 0.8 and full alpha; 1.5 s later both are gone.
		EngineHost.Run(39, 0.05f);
		Assert.True(one.transform.localScale.x < 0.8f && one.renderer.material.color.a < 1);
		Assert.Equal(0.8f, two.transform.localScale.x, 4);
		Assert.Equal(1, two.renderer.material.color.a);
		EngineHost.Run(30, 0.05f);
		Assert.Empty(Informs());
	}
}
