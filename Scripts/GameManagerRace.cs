/*
 * Runs a networked race session. On Start the host creates a room with starting properties and
 * every other client joins it by name. Once the room is entered, the player's car is spawned,
 * linked into the shared Game object, and a countdown coroutine starts. The master client writes
 * the countdown start time into a room property and the other clients read it back, so all clients
 * work out the same remaining time from network time. Update handles Escape and inactivity logout,
 * LeaveRoom tears down the car and room, OnLeftRoom loads the splash scene, and OnGUI draws team
 * rosters or a results panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;



public class GameManagerRace : Photon.MonoBehaviour
{
	public Transform playerPrefab;
	public Transform[] playerPrefabs;
	
	/// <summary>
	/// Shared game state, found in Start. Most methods read and write through it, so they depend on
	/// Start having found a Game.
	/// </summary>
	private Game g;
	
	
	public Car car;
	/// <summary>
	/// Turns a held Escape key into a single trigger per press, because Input.GetKey stays true on
	/// every frame the key is down.
	/// </summary>
	private bool holdingEscape = false;
	private GameObject photon;
	/// <summary>
	/// Local copy of this player's custom properties. setMyCustomProp and resetMyProps edit it and
	/// then resend the whole table.
	/// </summary>
	private Hashtable myProps;
	private ChatBraretia chat;
	
	
	public GUISkin customSkin;
	public Texture flagIconRed;
	public Texture flagIconBlue;
	public Texture bgResults;
	
	public static Color clr_brightRed = new Color(1,0.2f,0.2f);
	public static Color clr_brightBlue = new Color(0.2f,0.2f,1);
	
	public static Color clr_brightRed2 = new Color(1,0.5f,0.5f);
	public static Color clr_brightBlue2 = new Color(0.5f,0.5f,1);
	
	public string levelName = "";
	
	/// <summary>
	/// Seconds of car inactivity before the logout warning starts. Update leaves the room 10
	/// seconds after that.
	/// </summary>
	private float inactivityLogout = 40;
	private float logoutCountdown = 10;
	/// <summary>
	/// Last countdown value shown, so the warning goes out once per whole second and not once per
	/// frame.
	/// </summary>
	private float prevLogoutCountdown = 0;
	
	
	/// <summary>
	/// Grows by frame time and drives the blink of the local player's row in the results table. It
	/// is reset once it passes 0.6.
	/// </summary>
	private float cGUIframeTime;
	private PhotonPlayer[] sortedPlayerList;
	/// <summary>
	/// Results rows. The keys "name", "flags", "kills", "xp", "total", "level" and "teamName" hold
	/// strings and "isPlayer" holds a bool; OnGUI draws the rows only in "finish" mode and only
	/// when this is non-null.
	/// </summary>
	private Hashtable[] sortedPlayerListResults;
	
	
	//called after room is joined
	void OnJoinedRoom() 
	{ 	
		// Photon calls this after the room created or joined in Start has been entered. StartGame
		// needs PhotonNetwork.room to be set.
		print ("PhotonNetwork.room= "+PhotonNetwork.room);
		StartGame();	
 	} 
	

	IEnumerator OnLeftRoom()
	{		
		// Waits until the room is cleared and the client is connected again, and only then loads
		// "Splash".
		while(PhotonNetwork.room!=null || !PhotonNetwork.connected)
		{  
			yield return 0;
		}
		Application.LoadLevel ("Splash");
	}

	//sends the player's nickname and honor points to the database
	public IEnumerator savePlayerData()
	{
		// Guests skip the upload, but the coroutine still yields a value once so that a caller
		// waiting on it can finish.
		if(phpLogin.isGuest)
		{
			yield return true;
			yield break;
		}

		
		WWWForm form = new WWWForm ();
		form.AddField ("hash", phpLogin.hash);
        form.AddField ("login", phpLogin.formLogin);
		
		form.AddField ("nickname", PlayerPrefs.GetString("nickname"));
		form.AddField ("honorPoints", phpLogin.honorPoints);
		WWW www = new WWW (phpLogin.URL_playerUpdate, form);
		
		// Polls each frame until the request completes or reports an error. A reply body of
		// "dberror" is treated as a failure, which is only logged.
		while (!www.isDone && www.error==null) 
		{ 	
			yield return 0;
		}

		if (www.error != null || System.String.Equals(www.text,"dberror"))
		{
			print ("savePlayerData DB ERROR:"+www.error+":"+www.text);
		}
		else
		{
			print("\tsavePlayerData()  SAVED TO DB");
		}	
		
		yield return true;
	}
	

	void Start()
	{
		g= FindObjectOfType(typeof(Game)) as Game;

				
		// With the database and network off, this manager removes itself and nothing networked
		// runs.
		if(Game.dbNetOff)
		{
			Destroy(gameObject);	
			return;
		}
		
		
		photon=GameObject.Find("Photon");		
		chat=photon.GetComponent<ChatBraretia>();

		
		levelName=Application.loadedLevelName;	
		
		
		// Scenes with a build index below Game.offsetLevelNum get no room, so nothing is created
		// or joined there.
		if (Application.loadedLevel<Game.offsetLevelNum)
		{	
			
			return;
		}
		
		
		if(MainMenuBraretia.pIsHost)
		{
			Hashtable customRoomProperties=new Hashtable();
			
			customRoomProperties.Add("levelName",levelName);						
			customRoomProperties.Add("kills",0);						
			// Stored as the double 0.0 because clients read it back with a (double) cast; an int 0
			// would fail that cast.
			customRoomProperties.Add("startTimeRaceCountdown",0.0);
			customRoomProperties.Add("curMode",""); //pause, run
			
			
			// Only "levelName" is shown in lobby room listings.
			string [] customRoomLobby=new [] {"levelName"};
			
			
			int numMaxPlayers=6;
			
			
			// The room capacity is numMaxPlayers + 2, which is 8.
			PhotonNetwork.CreateRoom(MainMenuBraretia.pRoomName,true,true,numMaxPlayers+2,customRoomProperties,customRoomLobby);
		
		}
		else
		{			
			PhotonNetwork.JoinRoom(MainMenuBraretia.pRoomName);			
		}
	}

	void StartGame()
	{	
		myProps=new Hashtable();
	
		// Stored as strings because OnGUI reads them back with (string) casts.
		myProps.Add("killsWon","0");
		myProps.Add("flagsWon","0");
		myProps.Add("honorPoints",""+phpLogin.honorPoints);

		PhotonNetwork.player.SetCustomProperties(myProps);

		print ("my props: "+PhotonNetwork.player.customProperties.ToStringFull());
		
		
		// chosenCarNum is 1-based, so car 1 uses playerPrefabs[0]. The car spawns at this
		// manager's position.
		GameObject playerThing = PhotonNetwork.Instantiate(this.playerPrefabs[Game.chosenCarNum-1], transform.position, Quaternion.identity, 0);
		car = playerThing.GetComponent<Car>();
		car.initPos();
		
		g.car=car;
		
		g.cam.target=car.rigidbody;

		// The master sets the shared countdown start; every other client takes it from the room
		// properties.
		if(PhotonNetwork.isMasterClient) //master client!
		{
			g.startTimeRaceCountdown=PhotonNetwork.time;
			
			PhotonNetwork.room.customProperties["startTimeRaceCountdown"]=g.startTimeRaceCountdown;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);	
			StartCoroutine(startRaceCountdown());
			
		}
		else
		{
			g.startTimeRaceCountdown=(double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"];		
			
			// A client joining while the race is already running leaves at once instead of
			// entering mid-race.
			if((string)PhotonNetwork.room.customProperties["curMode"]=="race")
			{
				print("PROBLEM:  Race Already Started - Go Back To Lobby");
				
				LeaveRoom();
			}
			else
			{
				StartCoroutine(startRaceCountdown());
			}
		}
		
		
	}
	

 
	//Countdown...
	
	IEnumerator startRaceCountdown ()
	{
		
		StartCoroutine(g.setMode("countdown"));
		
		
		//wait few seconds here...
		Stoplight stoplight =FindObjectOfType(typeof(Stoplight)) as Stoplight;
		// Retries every 0.1 s while the start time is still 0. The master stamps it again and the
		// other clients read it again.
		while(g.startTimeRaceCountdown==0)
		{
			if(PhotonNetwork.isMasterClient) //master client!
			{
				g.startTimeRaceCountdown=PhotonNetwork.time;
				
				if(g.startTimeRaceCountdown >0)
				{
					print ("__NEW startTime:"+g.startTimeRaceCountdown);
					
					PhotonNetwork.room.customProperties["startTimeRaceCountdown"]=g.startTimeRaceCountdown;
					PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);				
					
					break;
				}
			}
			else
			{
				g.startTimeRaceCountdown=(double)PhotonNetwork.room.customProperties["startTimeRaceCountdown"];		
				
				if(g.startTimeRaceCountdown >0)
				{
					break;
				}
			}
			
			yield return new WaitForSeconds(0.1f);
			
		}
		
		
		while(PhotonNetwork.connected)
		{
			//time 12 - prev 10 = 2 
			//time 14 - prev 10 = 4
			
			g.elapsedTime=PhotonNetwork.time-g.startTimeRaceCountdown;
			g.curTimeLeft=Game.totalTimeRaceCountdown-g.elapsedTime;
			
			
			// The flag girl starts at 6 s left and the stoplight at 3 s. Their active flags stop
			// either one from starting twice.
			if(!stoplight.isFlagGirlActive && g.curTimeLeft<=6)
			{
				stoplight.startFlagGirl();
			}
			
			if(!stoplight.isActive && g.curTimeLeft<=3)
			{
				StartCoroutine(stoplight.startCountdown());
			}
			
			
			// The countdown ends as soon as less than 1 s is left, so the clock shows 00:01 last
			// and never 00:00.
			if(g.curTimeLeft <1)
			{
				print ("GameManagerRace Clock : COUNTDOWN FINISHED!");
				print("PhotonNetwork.time:"+PhotonNetwork.time+":"+g.startTimeRaceCountdown+":"+g.elapsedTime+":"+g.curTimeLeft+":"+Game.totalTimeRaceCountdown);
				print ("Start Race!");  
				
				// A client that is not the master sends startRace to its own car here only once it
				// is more than 10 s past the deadline.
				if(PhotonNetwork.isMasterClient || g.curTimeLeft< -10)
				{
					g.car.gameObject.SendMessage("startRace");
				}
				
				
				g.clockTxt.text="";
				g.curTimeLeft=0;
				break;
			}
			
			
		    // Example: 75.4 s floors to 75. Minutes are floor(75/60) = 1 and seconds are 75 % 60 =
		    // 15, shown padded as "01:15".
		    float fTime 	= (float)g.curTimeLeft;
		    float nSecond 	= Mathf.Floor(fTime); 
		    
		    float nMin 		= nSecond/60;
		    nSecond 		= nSecond % 60; 
		    
		    string minTxt = Mathf.FloorToInt(nMin).ToString(); 
		    string secTxt = Mathf.FloorToInt(nSecond).ToString(); 
		    
		    if (minTxt.Length < 2) 
		    { 
				minTxt = "0" + minTxt; 
			}
		    
		    if (secTxt.Length < 2) 
		    { 
				secTxt = "0" + secTxt; 
			}
		    
		    
		    string sText = minTxt + ":" + secTxt; 
			
			g.clockTxt.text=sText;

			yield return new WaitForSeconds(0.01f);
		}
		

	}

	
	//for ranking players
	void sortThePlayerList()
	{ 
		// Copies the players into sortedPlayerList in the order PhotonNetwork.playerList gives
		// them.
		sortedPlayerList=new PhotonPlayer[PhotonNetwork.playerList.Count];
		int pNum=0;
		
		foreach(PhotonPlayer p in PhotonNetwork.playerList)
		{	
			sortedPlayerList[pNum++]=p;
		}
		
		print ("TODO: sortThePlayerList() FOR GameManagerRace.cs!");
	}
	
	void Update()
	{		
		if(Input.GetKey(KeyCode.Escape)) 
		{
			if(!holdingEscape)
			{
				holdingEscape=true;
				
				LeaveRoom();
				
			}
		}
		else
		{
			holdingEscape=false;
		}
		
		
		// Inactivity is checked only during the race and only while in a room.
		if(g.mode=="race" && PhotonNetwork.room!=null)
		{
			if(g.car)
			{
				if(Time.time-g.car.timeOfLastActivity > inactivityLogout)
				{
					// Example: after 43.2 s idle, ceil(40 + 10 − 43.2) = 7. Warnings count down
					// from 10 to 1, and at 50 s idle the value reaches 0 or below and the player
					// leaves.
					logoutCountdown=Mathf.CeilToInt(inactivityLogout+10-(Time.time-g.car.timeOfLastActivity));
					
					if(logoutCountdown!=prevLogoutCountdown)
						{
						
						if(logoutCountdown>0)
						{
							g.inform ("[INACTIVE] You will be logged out in:"+logoutCountdown);
						}
						else
						{
							LeaveRoom();
						}
						
						prevLogoutCountdown=logoutCountdown;
					
					}
				}
			}
		}
	}

	public void LeaveRoom()
	{
		print("gameManager.LeaveRoom()");
		
		
		// Does nothing outside a room. Inside one, it destroys the car with "Departed!" if the
		// chat's photonView exists, leaves the room, and kills any "StreamBundle" object.
		// OnLeftRoom then loads Splash.
		if(PhotonNetwork.room!=null) //quit in lobby
		{	
			if(chat && chat.photonView!=null)
			{
				g.car.selfDestruct("Departed!");
			}
			
			PhotonNetwork.LeaveRoom();
			
			if(GameObject.Find("StreamBundle"))
			{
			GameObject.Find("StreamBundle").GetComponent<StreamBundle>().kill();
			}
			
		}
	}
	
	
	/// <summary>
	/// Goes through LeaveRoom, which does nothing if the room is already gone.
	/// </summary>
	void OnDisconnectedFromPhoton()
	{
		Debug.LogWarning("OnDisconnectedFromPhoton");
		
		LeaveRoom();
	}

	void OnFailedToConnectToPhoton()
	{
		Debug.LogWarning("OnFailedToConnectToPhoton");
		
		if(PhotonNetwork.room!=null)//quit in lobby
		{
			PhotonNetwork.LeaveRoom();
		}
		
		
		// Loads the splash scene unless it is already loaded.
		if(Application.loadedLevelName!="Splash")
		{
			print ("Load Splash!");
			Application.LoadLevel("Splash");
		}
	}

	
	
	/// <summary>
	/// Stores the value in myProps and resends the whole table to Photon.
	/// </summary>
	public void setMyCustomProp(string propName,string propValue)
	{
		myProps[propName]=propValue;
		PhotonNetwork.player.SetCustomProperties(myProps); 
		print (PhotonNetwork.player+"setMyCustomProp: "+propName + " = "+propValue);
		
		print (PhotonNetwork.player.customProperties.ToStringFull());
	}
	
	/// <summary>
	/// Clears the kill count on both the car and the player property. flagsWon is left as it is.
	/// </summary>
	public void resetMyProps()
	{
		g.car.killsWon=0;
		myProps["killsWon"]="0";
		PhotonNetwork.player.SetCustomProperties(myProps);
	}
	
	private void OnGUI()
	{
		if (PhotonNetwork.room == null)
		{
			return;
		}
		
		// Drawn before customSkin is applied, so this button uses whatever skin is active at that
		// point.
		if(GUI.Button(new Rect(0,0,45,20),"QUIT"))
		{
			LeaveRoom();
		}
		
		
		GUI.skin=customSkin;
		
		cGUIframeTime+=Time.deltaTime;
		
		
		if(System.String.Equals(g.mode,"finish") && sortedPlayerListResults==null)
		{
			print ("WARNING!: sortedPlayerListResults is NULL!  This should be populated no matter what!");
		}
		
		
		
		// Results panel. The return at the end of this block means the rosters below are not drawn
		// in "finish" mode.
		if(System.String.Equals(g.mode,"finish") && sortedPlayerListResults!=null)
		{
			
		
			GUIStyle headerStyle = GUI.skin.GetStyle("headerBig");
			GUIStyle headerStyle2 = GUI.skin.GetStyle("header");
					
		Rect rectResults = new Rect(Screen.width/2-bgResults.width/2,60,bgResults.width,bgResults.height);
 		
		
		
		GUI.Label(rectResults,bgResults);
		
 		GUILayout.BeginArea(rectResults);
		GUILayout.BeginVertical();

		GUILayout.Space(35);
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		// The header is coloured for the winning team. Any other value of winningTeam gives white.
		if(System.String.Equals(g.winningTeam,"red"))
		{
			headerStyle.normal.textColor=clr_brightRed;
		}
		else if(System.String.Equals(g.winningTeam,"blue"))
		{
			headerStyle.normal.textColor=clr_brightBlue;
		}
		else
		{
			headerStyle.normal.textColor=Color.white;
		}
		
		
		GUILayout.Label(g.resultsMsg, headerStyle);
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		
		GUILayout.BeginVertical();

		GUILayout.Space(75);

		
		for(int i=0;i<sortedPlayerListResults.Length;i++)
		{
			
				string thePlayerNickname=(string)sortedPlayerListResults[i]["name"];
				string theFlags=(string)sortedPlayerListResults[i]["flags"];
				string theKillsTotal=(string)sortedPlayerListResults[i]["kills"];
				string theXpTotal=(string)sortedPlayerListResults[i]["xp"];
				string theAwardTotal=(string)sortedPlayerListResults[i]["total"];
				string theLevel=(string)sortedPlayerListResults[i]["level"];
				string theTeam=(string)sortedPlayerListResults[i]["teamName"];
				bool isPlayer=(bool)sortedPlayerListResults[i]["isPlayer"];
				
			
			GUI.skin.label.alignment=TextAnchor.UpperLeft;
			
			// The row colour comes from the team: "red" gives light red and anything else gives
			// light blue.
			if(System.String.Equals(theTeam,"red"))
			{
				headerStyle2.normal.textColor=clr_brightRed2;
			}
			else
			{
				headerStyle2.normal.textColor=clr_brightBlue2;
			}
			
			// The local player's row turns white once cGUIframeTime passes 0.3. Resetting it after
			// 0.6 makes the row blink.
			if(isPlayer && cGUIframeTime>0.3)
			{
			headerStyle2.normal.textColor=Color.white;
				
				if(cGUIframeTime>0.6)
				{
			cGUIframeTime=0;
				}
			}
			
			
			int columnWidth=62;


			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
				
				GUILayout.Space(60);
				GUILayout.Label(thePlayerNickname, headerStyle2, GUILayout.Width(180));
				GUILayout.Label(theFlags, headerStyle2, GUILayout.Width(columnWidth));
				GUILayout.Label(theKillsTotal, headerStyle2, GUILayout.Width(columnWidth));
				GUILayout.Label(theXpTotal, headerStyle2, GUILayout.Width(columnWidth));
				GUILayout.Label(theAwardTotal, headerStyle2, GUILayout.Width(columnWidth));
				GUILayout.Label(theLevel, headerStyle2, GUILayout.Width(columnWidth));

			GUILayout.EndHorizontal();
			GUILayout.EndVertical();

		}
		
		GUILayout.EndVertical();
		
		GUILayout.EndVertical();
		GUILayout.EndArea();
		
		
		// Second area, placed relative to the background height, holding the next-round countdown
		// and a link button.
		rectResults = new Rect(Screen.width/2-bgResults.width/2,bgResults.height-50,bgResults.width,bgResults.height);
		GUILayout.BeginArea(rectResults);
		
		GUILayout.BeginVertical();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		headerStyle.normal.textColor=Color.white;
		
		GUILayout.Label("Next Round In: "+g.countdownToNextRound+" seconds...", headerStyle);
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		
		GUILayout.BeginHorizontal();
		GUILayout.Space(20);
	
		GUILayout.FlexibleSpace();
		
		GUI.skin.label.alignment=TextAnchor.UpperCenter;
		if(GUILayout.Button("3D-Multiplayer Games"))
		{
			// Opens an external page through the hosting browser page.
			Application.ExternalEval("window.open('http://quadaria.com', '_top');");
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		
		
		
		GUILayout.EndVertical();
		GUILayout.EndArea();

			return;
		}
		
		// Rosters: blue team on the left, red team on the right. Each car is looked up by the name
		// player.ID + "000", so ID 3 gives "3000", and the level shows 0 if no car is found.
		if(g)
		{
			
		// Drawn only once the blue flag exists; the red flag's owner is read alongside it.
		if(g.flagBlue)
		{
		Car flagBlueCar=g.flagBlue.ownerCar;
		Car flagRedCar=g.flagRed.ownerCar;

		GUILayout.BeginArea (new Rect(10, 60, 100, 400));
		GUILayout.BeginVertical();
		
		GUI.skin.label.normal.textColor=clr_brightBlue;
        GUI.skin.label.alignment = TextAnchor.UpperLeft;	
		
		string playerText="";
			
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			if(System.String.Equals((string)player.customProperties["teamName"],"blue"))
			{
			Car playerCar=g.getCarNamed(player.ID+"000");
			int curLevel=0;
			
			if(playerCar!=null)
			{
				curLevel=playerCar.curLevel;
			}
			
			GUILayout.BeginHorizontal();		
			
			
			
			// Shows the red flag icon beside a blue player whose name matches the red flag
			// carrier's nickname.
			if(flagRedCar && System.String.Equals(flagRedCar.nickname,player.name))
			{
				GUILayout.Label(flagIconRed, GUILayout.Width(24));
			}
			
			playerText=player.name;
			
			playerText+="\nLvl: "+curLevel;
			
			
			if(player.customProperties["killsWon"]!=null)
			{
				playerText+="\nK: "+(string)player.customProperties["killsWon"];
			}
			if(player.customProperties["flagsWon"]!=null)
			{
				playerText+="   F: "+(string)player.customProperties["flagsWon"];
			}
				
				
				GUILayout.Label(playerText);
			
			GUILayout.EndHorizontal();
			}
			
		}
				
		GUILayout.EndVertical();
		GUILayout.EndArea();
		
		
		GUILayout.BeginArea (new Rect(Screen.width-110, 60, 100, 400));
		GUILayout.BeginVertical();
		
		GUI.skin.label.normal.textColor=clr_brightRed;
        GUI.skin.label.alignment = TextAnchor.UpperRight;
		
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			if(String.Equals((string)player.customProperties["teamName"],"red"))
			{			
			Car playerCar=g.getCarNamed(player.ID+"000");
			int curLevel=0;
			if(playerCar!=null)
			{
				curLevel=playerCar.curLevel;
			}
			
			

			GUILayout.BeginHorizontal();
			
			playerText=player.name;
			
			playerText+="\nLvl: "+curLevel;

			
			if(player.customProperties["killsWon"]!=null)
			{
				playerText+="\nK: "+(string)player.customProperties["killsWon"];
			}
			if(player.customProperties["flagsWon"]!=null)
			{
				playerText+="   F: "+(string)player.customProperties["flagsWon"];
			}
			
				GUILayout.Label(playerText);
			
			// Shows the blue flag icon after a red player who carries the blue flag.
			if (flagBlueCar && String.Equals(flagBlueCar.nickname,player.name))
			{
				GUILayout.Label(flagIconBlue, GUILayout.Width(24));
			}
			
			GUILayout.EndHorizontal();
			
			}
			
		}
		
		
		GUILayout.EndVertical();
		GUILayout.EndArea();
		}
		}
	
	}

}
