/*
 * Single-player counterpart to GameManagerRace, with the same fields and the same database upload
 * coroutine. Start only resolves the Game and the level name and never touches a room. The
 * countdown runs on local Time.time and starts the race through g.startRace. Escape destroys the
 * player's car instead of leaving a room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;



public class GameManagerSingle : Photon.MonoBehaviour
{
	
	
	public Transform playerPrefab;
	public Transform[] playerPrefabs;
	
	
	private Game g;

	
	public Car car;
	private bool holdingEscape = false;
	private GameObject photon;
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
	
	private float inactivityLogout = 40;
	private float logoutCountdown = 10;
	private float prevLogoutCountdown = 0;
	
	
	private float cGUIframeTime;
	private PhotonPlayer[] sortedPlayerList;
	private Hashtable[] sortedPlayerListResults;
	
	
	//sends the player's nickname and honor points to the database
	public IEnumerator savePlayerData()
	{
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

				
		// With the database and network off, this manager removes itself.
		if(Game.dbNetOff)
		{
			Destroy(gameObject);	
			return;
		}
				
		
		levelName=Application.loadedLevelName;	

				
		if (Application.loadedLevel<Game.offsetLevelNum)
		{	
			
			return;
		}
				
	}
	
	IEnumerator startRaceCountdown ()
	{
		
		StartCoroutine(g.setMode("countdown"));

		Stoplight stoplight =FindObjectOfType(typeof(Stoplight)) as Stoplight;
	
		// The start time is stamped from local Time.time, so no network sync is involved.
		g.startTimeRaceCountdown=Time.time;
		
		// Loops every 0.01 s until less than 1 s is left, then starts the race and exits.
		while(true)
		{
			//time 12 - prev 10 = 2 
			//time 14 - prev 10 = 4
			
			g.elapsedTime=Time.time-g.startTimeRaceCountdown;
			g.curTimeLeft=Game.totalTimeRaceCountdown-g.elapsedTime;
			
			
			if(!stoplight.isFlagGirlActive && g.curTimeLeft<=6)
			{
				stoplight.startFlagGirl();
			}
			
			if(!stoplight.isActive && g.curTimeLeft<=3)
			{
				StartCoroutine(stoplight.startCountdown());
			}
			
			
			if(g.curTimeLeft <1)
			{
				print ("GameManagerRace Clock : COUNTDOWN FINISHED!");
				print("PhotonNetwork.time:"+PhotonNetwork.time+":"+g.startTimeRaceCountdown+":"+g.elapsedTime+":"+g.curTimeLeft+":"+Game.totalTimeRaceCountdown);
				print ("Start Race!");  
				
				StartCoroutine(g.startRace());
								
				g.clockTxt.text="";
				g.curTimeLeft=0;
				break;
			}
			
			
		    // Same clock formatting as the race version. For example, 9.7 s shows as "00:09".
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
	

	
	void Update()
	{		
		// Once per press, this destroys the car with a null message; g.car must already be set.
		if(Input.GetKey(KeyCode.Escape)) 
		{
			if(!holdingEscape)
			{
				holdingEscape=true;
				
				g.car.selfDestruct(null);
				
			}
		}
		else
		{
			holdingEscape=false;
		}
	}
}
