// The networked race, capture the flag and saving player data on the Photon and player-record
// service stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class NetworkTests : IDisposable
{
	/// <summary>
	/// Serve starts the record service on this port; the constructor points saves at the next port
	/// instead.
	/// </summary>
	const int Port = 8817;
	/// <summary>
	/// The real console writer, restored in Dispose.
	/// </summary>
	readonly TextWriter stdout = Console.Out;
	/// <summary>
	/// Everything printed during the test, where SaveLine looks for the save's result line.
	/// </summary>
	readonly StringWriter log = new StringWriter();
	/// <summary>
	/// phpLogin.URL_playerUpdate is static, so its value is kept here and put back in Dispose for
	/// later tests.
	/// </summary>
	readonly string url = phpLogin.URL_playerUpdate;
	/// <summary>
	/// Null unless the test called Serve.
	/// </summary>
	PlayerService.PlayerRecordService service;

	/// <summary>
	/// xUnit makes a new instance for each test, so the console capture and the address change
	/// apply per test.
	/// </summary>
	public NetworkTests()
	{
		Console.SetOut(log);
		// Nothing listens on the port after it, so a late save of a test without the service reaches no later test's.
		phpLogin.URL_playerUpdate = "http://127.0.0.1:" + (Port + 1) + "/playerUpdate";
	}

	public void Dispose()
	{
		Console.SetOut(stdout);
		phpLogin.URL_playerUpdate = url;
		service?.Stop();
	}

	/// <summary>
	/// Points saves at the service started here instead of the unused port.
	/// </summary>
	void Serve()
	{
		service = new PlayerService.PlayerRecordService(Port);
		service.Start();
		phpLogin.URL_playerUpdate = "http://127.0.0.1:" + Port + "/playerUpdate";
	}

	// The arena level with a GameManagerRace in place of the GameManagerBraretia, and a stoplight.
	static void RaceLevel()
	{
		ArenaLevel.Build();
		GameObject old = GameObject.Find("GameManager");
		GameManagerBraretia b = (GameManagerBraretia)old.GetComponent(typeof(GameManagerBraretia));
		// Deactivated as well as destroyed, so the battle manager is off at once even if the
		// destroy is only carried out later.
		old.active = false;
		Object.Destroy(old);
		GameManagerRace gm = (GameManagerRace)new GameObject("GameManager").AddComponent(typeof(GameManagerRace));
		// The race manager takes the skins, icons and car prefabs of the battle manager it
		// replaces.
		gm.customSkin = b.customSkin;
		gm.bgResults = b.bgResults;
		gm.flagIconRed = b.flagIconRed;
		gm.flagIconBlue = b.flagIconBlue;
		gm.playerPrefabs = b.playerPrefabs;
		Stoplight s = (Stoplight)new GameObject("Stoplight").AddComponent(typeof(Stoplight));
		s.flagGirl = ArenaLevel.Shape("flagGirl", s.transform, Vector3.zero);
		s.lampRed = ArenaLevel.Shape("lampRed", s.transform, Vector3.zero);
		s.lampYellow = ArenaLevel.Shape("lampYellow", s.transform, Vector3.zero);
		s.lampGreen = ArenaLevel.Shape("lampGreen", s.transform, Vector3.zero);
		// The stoplight's parts start hidden; the countdown shows the flag girl, then the lamps.
		foreach (GameObject o in new[] { s.flagGirl, s.lampRed, s.lampYellow, s.lampGreen }) o.active = false;
		// Named clips let tests compare the played sounds by name, such as beep, beep, go.
		s.snd_beep = new AudioClip { name = "beep" };
		s.snd_go = new AudioClip { name = "go" };
	}

	// Host (no room given) or joiner of a room another client made with players of these teams.
	static Game Load(bool race, Hashtable room = null, params string[] teams)
	{
		// The loader builds the race or arena level only for indices of at least
		// Game.offsetLevelNum; lower levels are loaded with nothing built.
		Action<int> loader = level => { if (level >= Game.offsetLevelNum) { if (race) RaceLevel(); else ArenaLevel.Build(); } };
		// An arena host comes straight from Support.Arena, and the loader is installed only for
		// later loads.
		if (!race && room == null)
		{
			Game a = Support.Arena();
			EngineHost.LevelLoader = loader;
			return a;
		}
		Support.Reset();
		EngineHost.LevelLoader = loader;
		PhotonNetwork.Connect();
		PhotonNetwork.playerName = "Player1";
		// Hosting is chosen only when no room is given.
		MainMenuBraretia.pIsHost = room == null;
		MainMenuBraretia.pRoomName = "room";
		if (room != null)
		{
			// A room of 10 with the given properties, plus one player per listed team, named "P"
			// and the team.
			Room r = PhotonNetwork.AddRoom("room", 10, room);
			foreach (string t in teams) PhotonNetwork.AddPlayer(r, "P" + t, new Hashtable { { "teamName", t } });
		}
		Application.LoadLevel("Forest");
		// Five frames let the loaded level start before the Game is looked up.
		EngineHost.Run(5, Support.Dt);
		return (Game)Object.FindObjectOfType(typeof(Game));
	}

	// Another client in the room with its car, as the server would show it.
	static Car Remote(string name, Hashtable props, Vector3 at)
	{
		PhotonPlayer p = PhotonNetwork.AddPlayer(PhotonNetwork.room, name, props);
		GameManagerBraretia gm = (GameManagerBraretia)Object.FindObjectOfType(typeof(GameManagerBraretia));
		// The car is spawned from the first player prefab and given to the new player, so it
		// counts as that client's car.
		GameObject go = PhotonNetwork.Instantiate(gm.playerPrefabs[0], at, Quaternion.identity, 0);
		((PhotonView)go.GetComponent(typeof(PhotonView))).owner = p;
		EngineHost.Run(2, Support.Dt);
		// Placed again after its first frames, so it stands at the requested point.
		go.transform.position = at;
		return (Car)go.GetComponent(typeof(Car));
	}

	/// <summary>
	/// done is checked before each frame, so no frame runs when it already holds, and once more at
	/// the end, so a condition met on the last frame still counts.
	/// </summary>
	static bool Until(Func<bool> done, float dt, int frames = 300)
	{
		for (int i = 0; i < frames && !done(); i++) EngineHost.Frame(dt);
		return done();
	}

	// Frames until the save's reply has been handled.
	string SaveLine()
	{
		// Sleeps 5 ms per step of 0.001 s, up to 400 steps, giving the background request about
		// two seconds of real time while game time barely moves; the result is the first trimmed
		// line mentioning savePlayerData, or null.
		Until(() => { Thread.Sleep(5); return log.ToString().Contains("savePlayerData"); }, 0.001f, 400);
		return log.ToString().Split('\n').FirstOrDefault(l => l.Contains("savePlayerData"))?.Trim();
	}

	static List<string> Informs() => GameObject.FindGameObjectsWithTag("informTxt")
		.Select(o => ((TextMesh)o.GetComponent(typeof(TextMesh))).text).ToList();

	/// <summary>
	/// The index of the exact text on the screen; the results checks read the five cells after it.
	/// </summary>
	static int Row(List<string> screen, string name)
	{
		int i = screen.IndexOf(name);
		Assert.True(i >= 0, name + " not on " + string.Join(" | ", screen));
		return i;
	}

	/// <summary>
	/// Worked timeline: the host's clock starts at 00:19 in countdown; the flag girl shows by 6 s
	/// left with the red lamp still off, the red lamp comes at 2.5–3 s left, and five frames into
	/// the race the green lamp is lit after the sounds beep, beep, go.
	/// </summary>
	[Fact]
	public void RaceHost_SharedCountdownShowsFlagGirlAndStoplightThenRaces()
	{
		Game g = Load(true);
		PhotonNetwork.AddPlayer(PhotonNetwork.room, "Player2", new Hashtable { { "teamName", "red" }, { "killsWon", "1" }, { "flagsWon", "2" } });
		EngineHost.Frame(Support.Dt);
		Assert.Contains("Player2\nLvl: 0\nK: 1   F: 2", EngineHost.ScreenTexts);
		Stoplight s = (Stoplight)Object.FindObjectOfType(typeof(Stoplight));
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.Equal("Forest", PhotonNetwork.room.customProperties["levelName"]);
		Assert.Equal(g.startTimeRaceCountdown, (double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"]);
		Assert.Equal("00:19", g.clockTxt.text);
		Assert.Equal("countdown", g.mode);

		Assert.True(Until(() => g.curTimeLeft <= 6, 0.2f));
		Assert.True(s.flagGirl.active);
		Assert.False(s.lampRed.active);
		Assert.True(Until(() => s.lampRed.active, 0.2f));
		Assert.InRange(g.curTimeLeft, 2.5, 3);
		Assert.True(Until(() => g.mode == "race", 0.2f));
		EngineHost.Run(5, 0.2f);
		Assert.True(s.lampGreen.active);
		Assert.False(s.lampYellow.active);
		Assert.Equal(new[] { "beep", "beep", "go" }, s.audio.played.Select(c => c.name));
		Assert.Matches(@"^00:0\d:\d\d$", g.clockTxt.text);
		Assert.Equal("race", PhotonNetwork.room.customProperties["curMode"]);
	}

	[Theory]
	[InlineData("countdown", true)]
	[InlineData("race", false)]
	public void RaceJoiner_RunsTheRoomsCountdownUntilTheMastersStart_LeavesOnceRaceHasBegun(string curMode, bool stays)
	{
		// Joining in countdown keeps the client in the room; joining during a race sends it back
		// to Splash.
		Game g = Load(true, new Hashtable { { "levelName", "Forest" }, { "startTimeRaceCountdown", 4.0 }, { "curMode", curMode } }, "blue");
		Assert.Equal(stays, PhotonNetwork.room != null);
		Assert.False(PhotonNetwork.isMasterClient);
		Assert.Equal(stays ? "Forest" : "Splash", Application.loadedLevelName);
		if (!stays) return;

		Stoplight s = (Stoplight)Object.FindObjectOfType(typeof(Stoplight));
		// With the room's start time of 4.0 the joiner's clock starts at 00:23.
		Assert.Equal("00:23", g.clockTxt.text);
		Assert.Equal("countdown", g.mode);
		Assert.True(Until(() => s.flagGirl.active, 0.2f));
		Assert.InRange(g.curTimeLeft, 5.5, 6);
		Assert.True(Until(() => s.lampRed.active, 0.2f));
		Assert.InRange(g.curTimeLeft, 2.5, 3);
		// Six more seconds pass the end of the countdown, yet the joiner stays in countdown with a
		// blank clock until the master's start arrives.
		EngineHost.Run(30, 0.2f);
		Assert.Equal("", g.clockTxt.text);
		Assert.Equal("countdown", g.mode);

		// The master's car, on which its netStartRace reaches this client.
		GameManagerRace gm = (GameManagerRace)Object.FindObjectOfType(typeof(GameManagerRace));
		GameObject master = PhotonNetwork.Instantiate(gm.playerPrefabs[0], Vector3.zero, Quaternion.identity, 0);
		((PhotonView)master.GetComponent(typeof(PhotonView))).owner = PhotonNetwork.otherPlayers[0];
		EngineHost.Frame(Support.Dt);
		master.SendMessage("netStartRace");
		Assert.True(Until(() => g.mode == "race", 0.2f));
	}

	/// <summary>
	/// Both ways, in race and battle, leave the room, send netExplode and bring up Splash within 3
	/// frames.
	/// </summary>
	[Theory]
	[InlineData(true, "Escape")]
	[InlineData(true, "QUIT")]
	[InlineData(false, "Escape")]
	[InlineData(false, "QUIT")]
	public void EscapeOrQuit_LeavesTheRoomAndLoadsSplash(bool race, string how)
	{
		Load(race);
		if (how == "QUIT") EngineHost.Click("QUIT");
		else EngineHost.Press(KeyCode.Escape);
		EngineHost.Run(3, Support.Dt);
		Assert.Null(PhotonNetwork.room);
		Assert.Contains("netExplode", PhotonNetwork.sentRPCs);
		Assert.Equal("Splash", Application.loadedLevelName);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void Idle_WarnsEverySecondThenLeaves(bool race)
	{
		Game g = Load(race);
		Assert.True(Until(() => g.mode == (race ? "race" : "battle"), 0.25f));
		// 39.9 seconds idle puts the car just short of the point where the warnings begin.
		g.car.timeOfLastActivity = Time.time - 39.9f;
		HashSet<string> seen = new HashSet<string>();
		// Collects every inform text seen until the room is left, within 150 frames of 0.1 s.
		Until(() => { seen.UnionWith(Informs()); return PhotonNetwork.room == null; }, 0.1f, 150);
		// Both sides are sorted because the set keeps no order; exactly the ten warnings 1 to 10
		// must appear.
		Assert.Equal(Enumerable.Range(1, 10).Select(n => "[INACTIVE] You will be logged out in:" + n).OrderBy(t => t),
			seen.Where(t => t.StartsWith("[INACTIVE]")).OrderBy(t => t));
		Assert.Null(PhotonNetwork.room);
		EngineHost.Run(2, Support.Dt);
		Assert.Equal("Splash", Application.loadedLevelName);
	}

	[Fact]
	public void Battle_CaptureScoresThenClockEndsWithResultsSavedAndNextRound()
	{
		Serve();
		Game g = Support.Arena(90);
		PlayerPrefs.SetString("nickname", "Ace");
		// A five-second round, so the clock already reads 00:04 once the remote car's frames have
		// run.
		Game.totalTime = 5;
		Car p2 = Remote("Player2", new Hashtable { { "teamName", "red" }, { "killsWon", "2" }, { "flagsWon", "0" }, { "honorPoints", "214" } }, new Vector3(20, 0.6f, 0));
		Assert.Equal("blue", PhotonNetwork.player.customProperties["teamName"]);
		Assert.Equal("red", p2.teamName);
		Assert.Equal("00:04", g.clockTxt.text);
		Assert.Contains("Player1\nLvl: 1\nK: 0   F: 0", EngineHost.ScreenTexts);
		Assert.Contains("Player2\nLvl: 2\nK: 2   F: 0", EngineHost.ScreenTexts);

		g.car.transform.position = g.flagRed.transform.position;
		// Ten frames of 0.05 s allow half a second for the grab.
		Assert.True(Until(() => g.flagRed.ownerCar == g.car, 0.05f, 10));
		g.car.transform.position = GameObject.Find("baseTrig-blue").transform.position;
		Assert.True(Until(() => g.mode == "flagCaptured", 0.05f, 10));
		Assert.Equal(1, g.car.flagsWon);
		Assert.Equal(1, g.teamBlueFlags);
		// The player property is the string "1" while the room's blueFlags is the number 1.
		Assert.Equal("1", PhotonNetwork.player.customProperties["flagsWon"]);
		Assert.Equal(1, PhotonNetwork.room.customProperties["blueFlags"]);
		Assert.Equal("Flag has been captured!", GameObject.Find("txt_staticInfo").GetComponent<TextMesh>().text);
		Assert.True(Until(() => g.mode == "battle", 0.1f, 30));
		Assert.Null(g.flagRed.ownerCar);
		Assert.False(g.flagRed.attachedToBase);

		Assert.True(Until(() => g.mode == "resetBattle", 0.1f, 60));
		Assert.Equal("savePlayerData()  SAVED TO DB", SaveLine());
		// The record is kept under the lowercased player name, holding the nickname and the
		// honour.
		Assert.Equal(("Ace", 100), service.records["player1"]);
		Assert.Equal(100, phpLogin.honorPoints);
		EngineHost.Frame(0.1f);
		List<string> screen = EngineHost.ScreenTexts;
		Assert.Contains("Team BLUE Wins! (x2 XP)", screen);
		Assert.Contains("Next Round In: 10 seconds...", screen);
		int i = Row(screen, "#1. Player1:");
		// The five cells after a name row; for Player2, 214 honour plus the row's +2 gives the 216
		// shown.
		Assert.Equal(new[] { "1", "0", "+5x2", "100", "2" }, screen.GetRange(i + 1, 5));
		i = Row(screen, "#2. Player2:");
		Assert.Equal(new[] { "0", "2", "+2", "216", "2" }, screen.GetRange(i + 1, 5));

		// 120 frames of 0.1 s cover the ten-second wait for the next round.
		Assert.True(Until(() => g.mode == "battle", 0.1f, 120));
		EngineHost.Frame(0.1f);
		Assert.Equal("00:04", g.clockTxt.text);
		Assert.Equal(0, g.teamBlueFlags);
		Assert.Equal("0", PhotonNetwork.player.customProperties["flagsWon"]);
		Assert.Contains("Player1\nLvl: 2\nK: 0   F: 0", EngineHost.ScreenTexts);

		// Round 2's rows start from the honour saved after round 1.
		Assert.True(Until(() => g.mode == "resetBattle", 0.1f, 60));
		EngineHost.Frame(0.1f);
		// The fourth cell after Player1's row in round 2 shows the 100 honour saved after round 1.
		Assert.Equal("100", EngineHost.ScreenTexts[Row(EngineHost.ScreenTexts, "#2. Player1:") + 4]);
	}

	[Fact]
	public void AnotherClientsCapture_LeavesTheFlagOnItsBase()
	{
		Game g = Load(false);
		Car p2 = Remote("Player2", new Hashtable { { "teamName", "red" } }, new Vector3(20, 0.6f, 0));
		// SendMessage acts at once, so the grab shows before any frame runs.
		p2.SendMessage("netFlagGrab");
		Assert.Equal(p2, g.flagBlue.ownerCar);
		p2.SendMessage("netFlagWon");
		EngineHost.Frame(Support.Dt);
		Assert.Equal("flagCaptured", g.mode);
		Assert.Equal((1, "red"), (g.teamRedFlags, g.winningTeam));
		Assert.True(g.flagBlue.attachedToBase);
		Assert.Equal(GameObject.Find("winTrans-blue").transform.position, g.flagBlue.transform.position);
	}

	/// <summary>
	/// Flags decide first, so one red flag beats five blue kills; with equal flags kills decide,
	/// and with both equal it is a tie; honour is 2 exactly where BLUE wins, so the player's car is
	/// on blue here.
	/// </summary>
	[Theory]
	[InlineData(1, 0, 0, 5, "Team RED Wins! (x2 XP)", 1)]
	[InlineData(0, 2, 9, 0, "Team BLUE Wins! (x2 XP)", 2)]
	[InlineData(1, 1, 0, 3, "BLUE Won most Kills! (x2 XP)", 2)]
	[InlineData(1, 1, 4, 3, "RED Won most Kills! (x2 XP)", 1)]
	[InlineData(1, 1, 2, 2, "It's a TIE!", 1)]
	public void BattleEnd_WinnerByFlagsThenKills_DoublesWinnersHonour(int redFlags, int blueFlags, int redKills, int blueKills, string msg, int honour)
	{
		Game g = Load(false);
		// A one-second round, so 20 frames of 0.1 s reach resetBattle.
		Game.totalTime = 1;
		g.teamRedFlags = redFlags;
		g.teamBlueFlags = blueFlags;
		g.teamRedKills = redKills;
		g.teamBlueKills = blueKills;
		g.car.killsWon = 1;
		Assert.True(Until(() => g.mode == "resetBattle", 0.1f, 20));
		EngineHost.Frame(0.1f);
		Assert.Equal(msg, g.resultsMsg);
		Assert.Contains(msg, EngineHost.ScreenTexts);
		Assert.Equal(honour, phpLogin.honorPoints);
	}

	/// <summary>
	/// A joiner takes the team with fewer players: red when the other is blue, blue when it is red
	/// or when red has two to blue's one.
	/// </summary>
	[Theory]
	[InlineData("blue", "red", "battle")]
	[InlineData("red", "blue", "pan")]
	[InlineData("red,red,blue", "blue", "battle")]
	public void BattleJoiner_BalancedTeamAndTheRoomsClockScoresAndMode(string others, string team, string mode)
	{
		Hashtable room = new Hashtable { { "levelName", "Forest" }, { "startTime", 0.5 }, { "curMode", mode },
			{ "blueKills", 3 }, { "redKills", 1 }, { "blueFlags", 2 }, { "redFlags", 0 } };
		// Each comma-separated team name adds one player.
		Game g = Load(false, room, others.Split(','));
		EngineHost.Frame(Support.Dt);
		Assert.False(PhotonNetwork.isMasterClient);
		Assert.Equal(team, PhotonNetwork.player.customProperties["teamName"]);
		Assert.Equal(team, g.car.teamName);
		Assert.Equal(0.5, g.startTime);
		Assert.Equal((3, 1, 2, 0), (g.teamBlueKills, g.teamRedKills, g.teamBlueFlags, g.teamRedFlags));
		Assert.Equal("Kills: 3", GameObject.Find("StatsBlueTeam").transform.Find("Kills").GetComponent<TextMesh>().text);
		Assert.Equal(mode, g.mode);
		// In battle the room's start time of 0.5 gives 08:00; in pan the clock is blank.
		Assert.Equal(mode == "battle" ? "08:00" : "", g.clockTxt.text);
	}

	[Fact]
	public void RocketKill_CountsForKillerAndTeam()
	{
		Game g = Load(false);
		EngineHost.Frame(0.1f);
		// The ray through the middle of the screen; the enemy goes 10 units beyond the player's
		// car along it, so shots at the centre reach it.
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(400, 300, 0));
		Car enemy = Remote("Player2", new Hashtable { { "teamName", "red" } },
			ray.GetPoint(Vector3.Distance(ray.origin, g.car.transform.position) + 10));
		// Gravity off keeps the enemy on the line of fire, and health 10 lets one hit kill it.
		enemy.rigidbody.useGravity = false;
		enemy.health = 10;
		EngineHost.MousePosition = new Vector3(400, 300, 0);
		EngineHost.SetMouseButton(0, true);
		Assert.True(Until(() => g.car.killsWon > 0, Support.Dt, 30));
		EngineHost.SetMouseButton(0, false);
		EngineHost.Frame(Support.Dt);
		Assert.Equal(1, g.car.killsWon);
		Assert.Equal((1, 0), (g.teamBlueKills, g.teamRedKills));
		Assert.Equal("1", PhotonNetwork.player.customProperties["killsWon"]);
		Assert.Equal(1, PhotonNetwork.room.customProperties["blueKills"]);
		Assert.Contains("Player1 destroyed Player2", Informs());
		Assert.Contains("Player1\nLvl: 0\nK: 1   F: 0", EngineHost.ScreenTexts);
	}

	[Theory]
	[InlineData(true, "ok")]
	[InlineData(true, "dberror")]
	[InlineData(true, "down")]
	[InlineData(true, "guest")]
	[InlineData(false, "dberror")]
	[InlineData(false, "down")]
	[InlineData(false, "guest")]
	public void SavePlayerData_PostsOrReportsTheError_GuestsSkip(bool race, string answer)
	{
		// "ok" and "dberror" have the service running, "down" leaves saves aimed at the unused
		// port, and "guest" makes no save.
		if (answer != "down") Serve();
		Game g = Load(race);
		PlayerPrefs.SetString("nickname", "Ace");
		phpLogin.honorPoints = 42;
		phpLogin.isGuest = answer == "guest";
		// An empty hash makes the service answer with an error.
		if (answer == "dberror") phpLogin.hash = "";
		if (race)
		{
			GameManagerRace gm = (GameManagerRace)Object.FindObjectOfType(typeof(GameManagerRace));
			// The race has no round end within these frames, so the save is started directly.
			gm.StartCoroutine(gm.savePlayerData());
		}
		else Game.totalTime = 1;
		EngineHost.Run(15, 0.1f);
		Assert.Equal(race ? "countdown" : "resetBattle", g.mode);
		string line = answer == "guest" ? null : SaveLine();
		// Only one save line may appear; "@" is used for a null line because string.Replace throws
		// on an empty search string.
		Assert.DoesNotContain("savePlayerData", log.ToString().Replace(line ?? "@", ""));
		if (answer == "ok") Assert.Equal("savePlayerData()  SAVED TO DB", line);
		if (answer == "dberror") Assert.Equal("savePlayerData DB ERROR::dberror", line);
		// The transport error text varies, so only the form of the line is matched.
		if (answer == "down") Assert.Matches("^savePlayerData DB ERROR:.+:$", line);
		// Only "ok" stores a record; with no service the count is taken as 0.
		Assert.Equal(answer == "ok" ? 1 : 0, service?.records.Count ?? 0);
		if (answer == "ok") Assert.Equal(("Ace", 42), service.records["player1"]);
	}
}
