// The start: does the engine's part and no more. It starts the player-record service stand-in,
// connects through the Photon stand-in as the lobby would, loads an arena level of the default title,
// holds the throttle and runs frames on simulated time until the first battle's clock has run out and
// the next round has begun, printing each change of the HUD texts, the inform messages and the results
// screen's labels.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class Program
{
	const float Dt = 0.05f;

	public static int Main()
	{
		PlayerService.PlayerRecordService service = new PlayerService.PlayerRecordService();
		service.Start();
		try
		{
			EngineHost.Levels = ArenaLevel.Levels;
			EngineHost.LevelLoader = level => ArenaLevel.Build();
			PhotonNetwork.Connect();
			PhotonNetwork.playerName = "Player1";
			PlayerPrefs.SetString("nickname", "Player1");
			phpLogin.hash = "session";
			phpLogin.formLogin = "player1";
			MainMenuBraretia.pIsHost = true;
			MainMenuBraretia.pRoomName = "arena";
			MainMenuBraretia.pLevelName = "Forest";
			Application.LoadLevel(MainMenuBraretia.pLevelName);
			EngineHost.SetAxis("Vertical", 1);

			Game game = null;
			Dictionary<TextMesh, string> shown = new Dictionary<TextMesh, string>();
			string results = "";
			bool battleOver = false;
			for (int frame = 0; frame < 40000; frame++)
			{
				EngineHost.Frame(Dt);
				if (!game) game = (Game)UnityEngine.Object.FindObjectOfType(typeof(Game));
				foreach (TextMesh t in (TextMesh[])UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
				{
					if (t.gameObject.active && t.text != "" && (!shown.TryGetValue(t, out string old) || old != t.text))
						Console.WriteLine("[{0,6:F2}s] {1}: {2}", Time.time, t.transform.parent.name + "/" + t.name, t.text);
					shown[t] = t.text;
				}
				if (game.mode == "resetBattle")
				{
					battleOver = true;
					string screen = string.Join(" | ", EngineHost.ScreenTexts);
					if (screen != results) Console.WriteLine("[{0,6:F2}s] results: {1}", Time.time, screen);
					results = screen;
					// The honour points' save is a real HTTP post: these frames leave its reply time to come.
					Thread.Sleep(5);
				}
				else if (battleOver && game.mode == "battle" && game.clockTxt.text != "")
				{
					Console.WriteLine("Next round has begun; its clock reads {0}.", game.clockTxt.text);
					return 0;
				}
			}
			Console.WriteLine("The battle did not reach its next round.");
			return 1;
		}
		finally
		{
			service.Stop();
		}
	}
}
