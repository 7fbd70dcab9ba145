/*
 * Runs one networked team match on the client. Start either creates the room, seeding team scores,
 * flag owners, start time and mode as room properties, or joins it by name. Once in the room,
 * StartGame picks the smaller team, publishes the local player's properties, spawns the chosen car
 * and syncs the shared start time. startCountdown then drives the clock from network time until
 * the battle ends and builds the ranked results table that OnGUI draws while the mode is
 * "resetBattle". myProps is created in StartGame and must exist before setMyCustomProp or
 * resetMyProps runs.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using Photon;

public class GameManagerBraretia : Photon.MonoBehaviour {	
	public Transform playerPrefab;
	/// <summary>
	/// Indexed by Game.chosenCarNum minus one in StartGame, so car number 1 spawns element 0.
	/// </summary>
	public Transform[] playerPrefabs;
	
	/// <summary>
	/// Found in the scene in Start; almost every other method dereferences it without a null check.
	/// </summary>
	private Game g;
	public Car car;
	
	
	/// <summary>
	/// Latch so that holding Escape calls LeaveRoom once per press rather than every frame.
	/// </summary>
	private bool holdingEscape = false;
	
	private GameObject photon;
	
	/// <summary>
	/// The local player's full property set; later single-key changes edit it and resend the whole
	/// table.
	/// </summary>
	private Hashtable myProps;
	
	private ChatBraretia chat;
	
	public GUISkin customSkin;
	
	public Texture flagIconRed;
	public Texture flagIconBlue;
	public Texture bgResults;
	
	public string levelName = string.Empty;
	/// <summary>
	/// After 40 idle seconds a warning countdown starts, and logout happens once 50 seconds have
	/// passed (inactivityLogout plus 10).
	/// </summary>
	private float inactivityLogout = 40f;
	private float logoutCountdown = 10f;
	private float prevLogoutCountdown = 0f;
	
	/// <summary>
	/// The first pair colours team headings and side lists; the lighter pair colours rows of the
	/// results table.
	/// </summary>
	public static Color clr_brightRed = new Color(1,.2f,.2f);
	public static Color clr_brightBlue = new Color(.2f,.2f,1);
	public static Color clr_brightRed2 = new Color(1,.5f,.5f);
	public static Color clr_brightBlue2 = new Color(.5f,.5f,1);
	
	void OnJoinedRoom()
	{
		print ("PhotonNetwork.room= "+PhotonNetwork.room);
		
		StartGame();

	}
	
	/// <summary>
	/// Keeps polling while a room is still set or the client is disconnected, so the Splash scene
	/// loads only after the room is gone and the connection is up.
	/// </summary>
	IEnumerator OnLeftRoom()
	{
		while(PhotonNetwork.room != null || !PhotonNetwork.connected) {
			yield return 0;
		}
		
		UnityEngine.Application.LoadLevel("Splash");
	}
	
	/// <summary>
	/// Guests skip the upload. Otherwise the login hash, login, nickname and honor points are
	/// posted, and the outcome is only printed; a response text of "dberror" counts as a failure
	/// just like a transport error.
	/// </summary>
	public IEnumerator savePlayerData() {
		if(phpLogin.isGuest) {
			yield return true;
			yield break;
		}
		WWWForm form = new WWWForm();
		form.AddField("hash",phpLogin.hash);
		form.AddField("login",phpLogin.formLogin);
		form.AddField("nickname",PlayerPrefs.GetString("nickname"));
		form.AddField("honorPoints",phpLogin.honorPoints);
 
		WWW www = new WWW(phpLogin.URL_playerUpdate,form) ;
 
		// Leaves the wait as soon as an error appears, without waiting for the request to finish.
		while (!www.isDone && www.error == null){
			yield return (0);
		}
		if (www.error != null || string.Equals(www.text,"dberror")){
			print("savePlayerData DB ERROR:" + www.error +":" + www.text);
		}
		else {
			print("\tsavePlayerData()  SAVED TO DB");

		}
		yield return true;
	}
	void Start() {
		g = FindObjectOfType(typeof(Game)) as Game;
				// With Game.dbNetOff the manager removes itself, so no room is created or joined.
				if(Game.dbNetOff) {
			Destroy(gameObject);
			return;
		}
		photon = GameObject.Find ("Photon");
		chat = photon.GetComponent<ChatBraretia>();

		levelName = UnityEngine.Application.loadedLevelName;
		// Scenes whose index is below Game.offsetLevelNum stop here, after g and chat are set but
		// without touching any room.
		if(UnityEngine.Application.loadedLevel < Game.offsetLevelNum) {
			return ;	
		}

		if(MainMenuBraretia.pIsHost) {
			// The value types matter: StartGame and startCountdown cast startTime to double and
			// the scores to int, so writing other types here would break those casts.
			Hashtable props = new Hashtable();
			props.Add("levelName",levelName);
			props.Add("blueKills",0);
			props.Add("redKills",0);
			props.Add("blueFlags",0);
			props.Add("redFlags",0);
			props.Add("flagOwner_red",string.Empty);
			props.Add("flagOwner_blue",string.Empty);
			props.Add("startTime",0.0);
			props.Add("curMode",string.Empty);
			// Only levelName is exposed to the lobby listing.
			string[] lobbyProps = {"levelName"};
			//just do max # of players/cars:
			int maxPlayers = 8;
			if(string.Equals(MainMenuBraretia.pLevelName,"City")) {
				maxPlayers = 10;
			}
			// Two slots beyond the car count, so 10 slots normally and 12 on the City level.
			PhotonNetwork.CreateRoom(MainMenuBraretia.pRoomName, true, true, (maxPlayers+2), props,lobbyProps);
		}
		else {
			PhotonNetwork.JoinRoom(MainMenuBraretia.pRoomName);
		}
	}
	
	void StartGame()
	{
		int redTeamNum = 0;
		int blueTeamNum =0;
		// Only the other players are counted. Ties, including an empty room, go to blue: red 2 and
		// blue 3 gives red, 2 and 2 gives blue.
		foreach(PhotonPlayer player in PhotonNetwork.otherPlayers ) {
			string othersTeam = (string)player.customProperties["teamName"];
			if(string.Equals(othersTeam,"red")) {
				redTeamNum++;	
			}
			else if(string.Equals(othersTeam,"blue")) {
				blueTeamNum++;	
			}
		}
		string myNextTeam;
		if(redTeamNum < blueTeamNum) {
			myNextTeam = "red";	
		}
		else {
			myNextTeam = "blue";
		}

		myProps = new Hashtable();
		myProps.Add("teamName",myNextTeam);
		// Scores are stored as strings, and every reader int.Parses them, so they must stay
		// numeric text.
		myProps.Add("killsWon", "0");
		myProps.Add("flagsWon", "0");
		myProps.Add ("honorPoints",string.Empty+phpLogin.honorPoints);
		PhotonNetwork.player.SetCustomProperties( myProps);
		print ("my props: "+PhotonNetwork.player.customProperties.ToStringFull());
		
		
		GameObject go = PhotonNetwork.Instantiate(this.playerPrefabs[Game.chosenCarNum-1], transform.position, Quaternion.identity, 0);
		car = go.GetComponent<Car>();
		
		car.assignTeam(myNextTeam);
		
		g.car = car;
		g.cam.target = car.rigidbody;

		// The master stamps the start time with network time. Joiners copy the start time, scores
		// and mode already in the room.
		if(PhotonNetwork.isMasterClient) {
			g.startTime = PhotonNetwork.time;
			PhotonNetwork.room.customProperties["startTime"] = g.startTime;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
			startClock();
		}
		else {
			g.startTime = (double)PhotonNetwork.room.customProperties["startTime"];
			g.teamBlueKills = (int)PhotonNetwork.room.customProperties["blueKills"];
			g.teamRedKills = (int)PhotonNetwork.room.customProperties["redKills"];
			g.teamBlueFlags = (int)PhotonNetwork.room.customProperties["blueFlags"];
			g.teamRedFlags = (int)PhotonNetwork.room.customProperties["redFlags"];
			g.updateTeamStats();
			// A joiner arriving mid-battle runs the clock; in any other mode it hands the mode to
			// Game's setMode coroutine.
			if((string)PhotonNetwork.room.customProperties["curMode"] == "battle") {
				startClock();
			}
			else {
				StartCoroutine(g.setMode ((string)PhotonNetwork.room.customProperties["curMode"]));
				print ("JOINER MODE:"+g.mode);
			}
		}
		
		
	}
	
	public void startClock() {
		StartCoroutine ( startCountdown () );
	}
	/// <summary>
	/// Phase one waits, polling every 0.1 s, until startTime is nonzero: the master writes
	/// PhotonNetwork.time, and others read the room property. Phase two starts the battle and
	/// refreshes the clock about every 0.01 s while connected.
	/// </summary>
	private IEnumerator startCountdown()
	{
		while(g.startTime == 0) {
			if(PhotonNetwork.isMasterClient) {
				g.startTime = PhotonNetwork.time;
				if(g.startTime > 0) {
					print ("__NEW startTime:"+g.startTime);
					PhotonNetwork.room.customProperties["startTime"] = g.startTime;
					PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
					break;
				}
			}
			else {
				g.startTime = (double)PhotonNetwork.room.customProperties["startTime"];
				if(g.startTime > 0) {
					break;
				}
			}
			yield return new WaitForSeconds (0.1f);
		}
		g.StartBattle();
		
		while (PhotonNetwork.connected)
		{
			// Uses shared network time, so every client computes the same remaining time.
			g.elapsedTime = PhotonNetwork.time-g.startTime;
			g.curTimeLeft = Game.totalTime - g.elapsedTime;
			// A non-master stops counting as soon as the mode becomes "resetBattle", and it builds
			// the results at that point.
			if(!PhotonNetwork.isMasterClient && g.mode == "resetBattle") {
				g.curTimeLeft = 0;
				g.clockTxt.text = string.Empty;
				print ("NonMaster, NO LONGER IN BATTLE, so setting clock immediately to 0");
				sortThePlayerList();
				print ("===============SORT IT!====================");
				break;
			}
			if(g.curTimeLeft < 0) {
				print ("GameManagerBraretia Clock : BATTLE FINISHED!");
				print("PhotonNetwork.time:"+PhotonNetwork.time+":"+g.startTime+":"+g.elapsedTime+":"+
					 g.curTimeLeft+":"+Game.totalTime);
				print ("Battle Needs to be reset!");
				// Normally only the master triggers the reset; a non-master does it itself once
				// the clock is more than 10 seconds overdue.
				if(PhotonNetwork.isMasterClient || g.curTimeLeft < -10) {
					g.car.gameObject.SendMessage("resetBattle");
				}
				g.clockTxt.text = string.Empty;
				g.curTimeLeft = 0;
				sortThePlayerList();
				print ("===============SORT IT! 2====================");
				break;
			}
			
			// Example: 125.7 seconds left floors to 125, giving 2.08 minutes shown as "02" and 5
			// seconds shown as "05", so the clock reads "02:05".
			float fTime = (float)g.curTimeLeft;
			float nSecond = Mathf.Floor(fTime);
			float nMin = nSecond/60f;
			nSecond = nSecond % 60;
			string minTxt = Mathf.FloorToInt(nMin).ToString();
			string secTxt = Mathf.FloorToInt(nSecond).ToString();
			if(minTxt.Length < 2) {
				minTxt = "0"+minTxt;	
			}
			if(secTxt.Length < 2) {
				secTxt = "0" +secTxt;
			}
			string sText = minTxt + ":" + secTxt;
			g.clockTxt.text = sText;

			yield return new WaitForSeconds (0.01f);
		}
	}

	/// <summary>
	/// Copies the player list, sorts it by score with highest first, and stores one Hashtable row
	/// of display strings per player for OnGUI.
	/// </summary>
	private void sortThePlayerList() {
		
		sortedPlayerList = new PhotonPlayer[PhotonNetwork.playerList.Count];
		int i=0;
		foreach(PhotonPlayer p in PhotonNetwork.playerList) {
			sortedPlayerList[i++] = p;
		}
		Array.Sort(sortedPlayerList, new PhotonPlayerCompare() );
		
		sortedPlayerListResults = new Hashtable[sortedPlayerList.Length] ;
		i=0;
		foreach(PhotonPlayer p in sortedPlayerList) {
			int kills = 0;
			int flags = 0;
			// Cars are looked up by the player ID followed by "000"; for example, ID 3 looks up
			// "3000".
			Car playerCar = g.getCarNamed(""+p.ID+"000");
			if(p.customProperties["killsWon"] != null) {
				kills = int.Parse((string)p.customProperties["killsWon"]);
			}
			if(p.customProperties["flagsWon"] != null) {
				flags = int.Parse((string)p.customProperties["flagsWon"]);
			}
			// 4 kills and 2 flags give 4 + 2×Game.flagWinBonusCoef, and that total doubles for the
			// winning team.
			int total = kills + (flags*Game.flagWinBonusCoef);
			if(string.Equals((string)p.customProperties["teamName"],g.winningTeam )) {
				total += total;
			}
			
			string nameValue = "#"+(i+1)+". "+p.name +":";
			string flagsValue = (string)p.customProperties["flagsWon"];
			string killsValue = (string)p.customProperties["killsWon"];
			
			string xpValue = "+" + total;
			
			if(string.Equals((string)p.customProperties["teamName"],g.winningTeam )) {
				// For winners the doubled total is shown as half and then "x2"; for example, a
				// total of 12 shows as "+6x2".
				xpValue = "+" + total/2+"x2";
			}
			// Stored honor points are added to the round score, and the level is computed only
			// when honor points exist, otherwise it shows 0.
			int totalResults = total;
			if(p.customProperties["honorPoints"] != null) {
				totalResults += int.Parse((string)p.customProperties["honorPoints"] );
			}
			
			int lvl = 0;
			if(p.customProperties["honorPoints"] != null) {
				lvl = Game.calcLevel (totalResults);
			}
			
			if(playerCar != null) {
				// Only cars other than the local player's get their level assigned here.
				if(!playerCar.isPlayer) {
					playerCar.assignLevel(totalResults );
				}
			}
			else {
				print ("WARNING: _car is null!");	
			}
			
			string levelNum = ""+lvl;
			
			sortedPlayerListResults[i] = new Hashtable ();
			sortedPlayerListResults[i]["name"] = nameValue;
			sortedPlayerListResults[i]["flags"] = flagsValue;
			sortedPlayerListResults[i]["kills"] = killsValue;
			sortedPlayerListResults[i]["xp"] = xpValue;
			sortedPlayerListResults[i]["total"] = ""+totalResults;
			sortedPlayerListResults[i]["level"] = levelNum;
			sortedPlayerListResults[i]["teamName"] = (string)p.customProperties["teamName"];
			// Marks the local player's row so OnGUI can make it blink.
			sortedPlayerListResults[i]["isPlayer"] = (playerCar == g.car);
			i++;
		}
		
	}

	/// <summary>
	/// Returns totalY minus totalX, so higher raw scores sort first; the winning-team doubling is
	/// not part of the ordering.
	/// </summary>
	public class PhotonPlayerCompare : Comparer<PhotonPlayer> {
		public override int Compare(PhotonPlayer playerX, PhotonPlayer playerY) {
			int killsX = 0;
			int flagsX = 0;
			if(playerX.customProperties["killsWon"] != null) {
				killsX = int.Parse((string)playerX.customProperties["killsWon"]);
			}
			if(playerX.customProperties["flagsWon"] != null) {
				flagsX = int.Parse((string)playerX.customProperties["flagsWon"]);
			}
			int totalX = killsX + (flagsX*Game.flagWinBonusCoef);
			
			int killsY = 0;
			int flagsY = 0;
			if(playerY.customProperties["killsWon"] != null) {
				killsY = int.Parse((string)playerY.customProperties["killsWon"]);
			}
			if(playerY.customProperties["flagsWon"] != null) {
				flagsY = int.Parse((string)playerY.customProperties["flagsWon"]);
			}
			int totalY = killsY + (flagsY*Game.flagWinBonusCoef);
			return (totalY-totalX);
	    }

	}
	
	private PhotonPlayer[] sortedPlayerList;
	private Hashtable[] sortedPlayerListResults;
	float cGUIframeTime = 0f;

	
	void Update()
	{
		if(Input.GetKey(KeyCode.Escape))
		{
			if(!holdingEscape) {
				
				holdingEscape = true;
					LeaveRoom();
			}
		}
		else {
			holdingEscape = false;
		}
		
		//INACTIVITY TIMEOUT
		if(string.Equals(g.mode,"battle") && PhotonNetwork.room != null && g.car) {
			if((Time.time - g.car.timeOfLastActivity) > inactivityLogout) {
				// Example: 45 idle seconds gives ceil(50 − 45) = 5, shown once as "logged out
				// in:5"; messages only change when the whole-second value changes, and at 0 or
				// below LeaveRoom runs.
				logoutCountdown = Mathf.CeilToInt(  inactivityLogout+10 - (Time.time - g.car.timeOfLastActivity) );
				
				if(logoutCountdown != prevLogoutCountdown) {
					if(logoutCountdown > 0) {
						g.inform ("[INACTIVE] You will be logged out in:"+logoutCountdown);
					}
					else {
						LeaveRoom();
					}
					prevLogoutCountdown = logoutCountdown;
				}
			}
		}
	}

	
	/// <summary>
	/// Does nothing outside a room. Inside one, it destroys the own car with "Departed!" only when
	/// chat and its photonView exist, leaves the room, then kills any StreamBundle object.
	/// </summary>
	public void LeaveRoom()
	{
		print ("gameManager.LeaveRoom()");
		if(PhotonNetwork.room != null) {
			if(chat != null && chat.photonView != null) {
				g.car.selfDestruct("Departed!");
			}

			PhotonNetwork.LeaveRoom();
			if(GameObject.Find("StreamBundle")) {
				GameObject.Find("StreamBundle").GetComponent<StreamBundle>().kill();
			}
		}
	}
	
	/// <summary>
	/// Disconnection goes through the same path as a manual quit.
	/// </summary>
	private void OnDisconnectedFromPhoton()
	{
		Debug.LogWarning("OnDisconnectedFromPhoton");
		LeaveRoom();
	}

	/// <summary>
	/// Leaves any room and reloads the Splash scene unless it is already loaded.
	/// </summary>
	private void OnFailedToConnectToPhoton()
	{
		Debug.LogWarning("OnFailedToConnectToPhoton");
		
		if(PhotonNetwork.room != null) {
			PhotonNetwork.LeaveRoom();
		}
		if(UnityEngine.Application.loadedLevelName != "Splash") {
			print ("Load Splash!");
			UnityEngine.Application.LoadLevel("Splash");
		}
	}
	
	/// <summary>
	/// Changes one key and resends the whole myProps table; this throws if StartGame has not
	/// created myProps yet.
	/// </summary>
	public void setMyCustomProp(string propName, string propValue) {
		myProps[propName] = propValue;
		PhotonNetwork.player.SetCustomProperties( myProps);
		print (PhotonNetwork.player+"setMyCustomProp: "+propName+" = "+propValue);
		print (PhotonNetwork.player.customProperties.ToStringFull());
	}
	
	/// <summary>
	/// Zeroes the car's counters and writes "0" strings so the int.Parse readers keep working.
	/// </summary>
	public void resetMyProps() {
		g.car.killsWon=0;
		g.car.flagsWon=0;
		myProps["killsWon"] = "0";
		myProps["flagsWon"] = "0";
		PhotonNetwork.player.SetCustomProperties( myProps);
	}
	
	/// <summary>
	/// Draws nothing outside a room. Otherwise it shows a QUIT button, plus either the results
	/// screen during "resetBattle" or the two team lists.
	/// </summary>
	private void OnGUI()
	{
		if(PhotonNetwork.room == null) {
			return;
		}
		
		if (GUI.Button (new Rect (0, 0, 45, 20), "QUIT"))
		{
			LeaveRoom();
		}
		

		GUI.skin = customSkin;
		
		// Drives the blink of the local row: after 0.3 s it draws white, and past 0.6 s the timer
		// restarts.
		cGUIframeTime += Time.deltaTime;
		
		if(string.Equals(g.mode,"resetBattle") && sortedPlayerListResults == null) {
			print ("WARNING!: sortedPlayerListResults is NULL!  This should be populated no matter what!");
		}
		
		if(string.Equals(g.mode,"resetBattle") && sortedPlayerListResults != null) {
	GUIStyle headerBig = GUI.skin.GetStyle("headerBig");
	GUIStyle headerStyle = GUI.skin.GetStyle("header");
	
	// The results panel is centred horizontally, 60 pixels from the top of the screen.
	Rect bgRect = new Rect ( (Screen.width/2)-(bgResults.width/2), 60, bgResults.width, bgResults.height );
	GUI.Label( bgRect, bgResults);

		// Headline colour follows the winning team, and any other value gives white.
		if(string.Equals(g.winningTeam,"red")) {
			headerBig.normal.textColor = clr_brightRed;	
		}
		else if(string.Equals(g.winningTeam,"blue")) {
			headerBig.normal.textColor = clr_brightBlue;	
		}
		else {
			headerBig.normal.textColor = Color.white;	
		}
		
	const int bgTextWidth = 62;
	
	GUILayout.BeginArea(bgRect);
	GUILayout.BeginVertical();
	GUILayout.Space( 35 );
		GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(g.resultsMsg, headerBig);
			GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginVertical();
	GUILayout.Space( 75 );
			for(int i=0; i < sortedPlayerListResults.Length; i++) {
				string nameValue = (string)sortedPlayerListResults[i]["name"] ;
				string flagsValue = (string)sortedPlayerListResults[i]["flags"] ;
				string killsValue = (string)sortedPlayerListResults[i]["kills"] ;
				string xpValue = (string)sortedPlayerListResults[i]["xp"] ;
				string totalValue = (string)sortedPlayerListResults[i]["total"] ;
				string levelValue = (string)sortedPlayerListResults[i]["level"] ;
				string teamName = (string)sortedPlayerListResults[i]["teamName"] ;
				bool isPlayer = (bool)sortedPlayerListResults[i]["isPlayer"] ;
				
				GUI.skin.label.alignment = TextAnchor.UpperLeft;
				// Red team rows use light red, and every other team name uses light blue.
				if(string.Equals(teamName,"red")) {
					headerStyle.normal.textColor = clr_brightRed2;
				}
				else {
					headerStyle.normal.textColor = clr_brightBlue2;
				}
				
				if(isPlayer && cGUIframeTime > 0.3f) {
					headerStyle.normal.textColor =Color.white;
					if(cGUIframeTime > 0.6f) {
						cGUIframeTime = 0;
					}
				}
				
					GUILayout.BeginVertical();
					GUILayout.BeginHorizontal();
					GUILayout.Space(60);
					GUILayout.Label(nameValue,headerStyle,GUILayout.Width(180));
					
					GUILayout.Label(flagsValue,headerStyle,GUILayout.Width(bgTextWidth));
					GUILayout.Label(killsValue,headerStyle,GUILayout.Width(bgTextWidth));
					GUILayout.Label(xpValue,headerStyle,GUILayout.Width(bgTextWidth));
					GUILayout.Label(totalValue,headerStyle,GUILayout.Width(bgTextWidth));
					GUILayout.Label(levelValue,headerStyle,GUILayout.Width(bgTextWidth));
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
			}
		GUILayout.EndVertical();
	GUILayout.EndVertical();
	GUILayout.EndArea();
	
	
	// A second area placed lower on the screen holds the next-round countdown and a link button.
	bgRect = new Rect ( (Screen.width/2)-(bgResults.width/2), bgResults.height-50, bgResults.width, bgResults.height );

		GUILayout.BeginArea(bgRect);
		GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				
				headerBig.normal.textColor = Color.white;
				GUILayout.Label("Next Round In: "+g.countdownToNextRound+" seconds...", headerBig);
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Space(20);
			GUILayout.FlexibleSpace();
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			
			if(GUILayout.Button("3D-Multiplayer Games"))
					Application.ExternalEval("window.open('http://games.example', '_top');");
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
		}
		else if(g && g.flagBlue) {
			Car blueFlagCar = g.flagBlue.ownerCar;
			Car redFlagCar = g.flagRed.ownerCar;
			
			//UPPERLEFT
			GUILayout.BeginArea(new Rect(10,60,100,400));
				GUILayout.BeginVertical();
					GUI.skin.label.normal.textColor = clr_brightBlue;	
					GUI.skin.label.alignment = TextAnchor.UpperLeft;
				string nicknameList1 = string.Empty;
				// Blue players are listed on the left, and a red flag icon precedes whichever blue
				// player's name matches the red flag carrier's nickname.
				foreach(PhotonPlayer player in PhotonNetwork.playerList)
				{
						if(string.Equals((string)player.customProperties["teamName"],"blue")) {
						
						Car playerCar = g.getCarNamed(""+player.ID+"000");
						
						int lvl = 0;
						if(playerCar != null) {
							lvl = playerCar.curLevel;
						}
						
						GUILayout.BeginHorizontal();
						if(redFlagCar && string.Equals(redFlagCar.nickname,player.name)) {
							GUILayout.Label(flagIconRed,GUILayout.Width(24));
						}
						nicknameList1 = player.name;
						
						nicknameList1 += "\nLvl: "+lvl;
						if(player.customProperties["killsWon"] != null) {
							nicknameList1 += "\nK: "+(string)player.customProperties["killsWon"];
						}
						if(player.customProperties["flagsWon"] != null) {
							nicknameList1 += "   F: "+(string)player.customProperties["flagsWon"];
						}
						GUILayout.Label(nicknameList1);
						GUILayout.EndHorizontal();
					}
				}
				GUILayout.EndVertical();
			GUILayout.EndArea();
			
			//UPPERRIGHT
			GUILayout.BeginArea(new Rect(Screen.width-110,60,100,400));
				GUILayout.BeginVertical();
					GUI.skin.label.normal.textColor = clr_brightRed;	
					GUI.skin.label.alignment = TextAnchor.UpperRight;
			string nicknameList2 = string.Empty;
			// Red players are listed on the right, with the blue flag icon after the name of the
			// player carrying it.
			foreach(PhotonPlayer player in PhotonNetwork.playerList)
			{
				if(string.Equals((string)player.customProperties["teamName"],"red")) {
					
					Car playerCar = g.getCarNamed(""+player.ID+"000");
					
					int lvl = 0;
					if(playerCar != null) {
						lvl = playerCar.curLevel;
					}
					
					GUILayout.BeginHorizontal();
					
					nicknameList2 = player.name ;
					nicknameList2 += "\nLvl: "+lvl;
					if(player.customProperties["killsWon"] != null) {
						nicknameList2 += "\nK: "+(string)player.customProperties["killsWon"];
					}
					if(player.customProperties["flagsWon"] != null) {
						nicknameList2 += "   F: "+(string)player.customProperties["flagsWon"];
					}
					GUILayout.Label(nicknameList2 );
					if(blueFlagCar && string.Equals(blueFlagCar.nickname,player.name)) {
						GUILayout.Label(flagIconBlue,GUILayout.Width(24));
					}
					GUILayout.EndHorizontal();
				}
			}
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
	
	}
}
