// What every test shares: one engine, so tests run one at a time, each from a fresh level.
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Support
{
	public const float Dt = 0.02f;

	// An empty engine, no Photon room, and the game's statics as a new run has them.
	public static void Reset()
	{
		EngineHost.Reset();
		PhotonNetwork.Reset();
		Game.dbNetOff = false;
		Game.sponsor = null;
		Game.paths = null;
		Game.totalTime = 480;
		phpLogin.isGuest = false;
		phpLogin.hash = "session";
		phpLogin.formLogin = "player1";
		phpLogin.honorPoints = 0;
		EngineHost.Levels = ArenaLevel.Levels;
	}

	// The arena level of the default title, hosted as the lobby would by a player with these honour points, after its first frames.
	public static Game Arena(int honour = 0)
	{
		Reset();
		phpLogin.honorPoints = honour;
		EngineHost.LevelLoader = level => ArenaLevel.Build();
		PhotonNetwork.Connect();
		PhotonNetwork.playerName = "Player1";
		MainMenuBraretia.pIsHost = true;
		MainMenuBraretia.pRoomName = "arena";
		MainMenuBraretia.pLevelName = "Forest";
		Application.LoadLevel("Forest");
		EngineHost.Run(5, Dt);
		return (Game)Object.FindObjectOfType(typeof(Game));
	}

	// An offline race on track 1: the level holds "dbcarpos" and a "FinishBox"; Game.dbCar is the car prefab.
	public static Game OfflineRace()
	{
		Reset();
		EngineHost.LevelLoader = level =>
		{
			Game game = ArenaLevel.Build();
			GameManagerBraretia gm = (GameManagerBraretia)Object.FindObjectOfType(typeof(GameManagerBraretia));
			game.dbCar = (Car)gm.playerPrefabs[0].GetComponent(typeof(Car));
			Point start = new Paths(1).points[0] as Point;
			GameObject pos = new GameObject("dbcarpos");
			pos.transform.position = start.position;
			pos.transform.rotation = start.rotation;
			GameObject.Find("Ground").transform.position = start.position - new Vector3(0, 0.5f, 0);
		};
		Application.LoadLevel(Game.offsetLevelNum + 1);
		EngineHost.Run(5, Dt);
		return (Game)Object.FindObjectOfType(typeof(Game));
	}
}
