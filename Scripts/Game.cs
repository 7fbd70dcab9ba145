/*
 * Runs one level of a car game as a Unity behaviour. Awake picks per-title settings, finds scene
 * objects and HUD text by name, and sets up audio. Start then hands off to StartGame, which builds
 * the track Paths, spawns cars and starts the race or battle flow. Game progress is a string state
 * machine held in mode, changed in this class only through the setMode coroutine, which notifies
 * the player car and shows or hides HUD pieces for each mode. Update handles pause, mute, exit and
 * the finish-screen slide, and the static helpers turn XP into levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;

/// <summary>
/// Per-level state lives in instance fields, most hidden from the Inspector. The [NonSerialized]
/// statics hold settings and choices that stay with the class rather than with any one scene
/// object.
/// </summary>
[Serializable]
public class Game : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Holds one of the mode strings Awake assigns, or null. Wherever it is tested, null selects
    /// the solo path: numbered enemies, keyboard pause and exit, and the local finish screen.
    /// </summary>
    [UnityEngine.HideInInspector]
    public object multiplayerMode;
    public bool isPlayLevel;
    public bool dbResetUnlockLevel;
    public bool dbFinish;
    public Car dbCar;
    public bool inAuthoring = true;
    public bool enemiesEnabled = true;
    public bool mouseAimEnabled = true;
    public bool generateMarkers;
    public string groundType = "dirt";
    public int totalLaps;
    /// <summary>
    /// Computed in Awake as the loaded scene index minus offsetLevelNum. For example, scene 4 with
    /// offset 2 gives track 2, which is also the lowest track that allows marker generation in
    /// StartGame.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int trackNum;
    [UnityEngine.HideInInspector]
    public int unlockLevel;
    [UnityEngine.HideInInspector]
    public Car car;
    public FinishBox finishBox;
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject water;
    /// <summary>
    /// Set by setPause and cleared by every setMode call. Update's P key reads it to choose between
    /// pausing and resuming.
    /// </summary>
    [UnityEngine.HideInInspector]
    public bool paused;
    [UnityEngine.HideInInspector]
    public int muteLevel;
    public UnityEngine.GameObject screen_title;
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject screen_bg;
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject screen_Continue;
    UnityEngine.GameObject screen_finish;
    UnityEngine.GameObject screen_finish_completed;
    public UnityEngine.GameObject screen_inst;
    public UnityEngine.GameObject speedometer;
    [UnityEngine.HideInInspector]
    public UnityEngine.TextMesh infoTxt;
    [UnityEngine.HideInInspector]
    public UnityEngine.TextMesh clockTxt;
    [UnityEngine.HideInInspector]
    public UnityEngine.TextMesh txt_staticInfo;
    [UnityEngine.HideInInspector]
    public UnityEngine.TextMesh txt_rank;
    UnityEngine.TextMesh txt_finish_rank;
    UnityEngine.TextMesh txt_finish_time;
    public UnityEngine.TextMesh txt_finish_topSpeed;
    [UnityEngine.HideInInspector]
    public object lapTime;
    [UnityEngine.HideInInspector]
    public double startTime;
    [UnityEngine.HideInInspector]
    public double startTimeRaceCountdown;
    [UnityEngine.HideInInspector]
    public double elapsedTime;
    [UnityEngine.HideInInspector]
    public double curTimeLeft;
    [UnityEngine.HideInInspector]
    public int cframe;
    /// <summary>
    /// Rebuilt by StartGame from trackNum. Marker placement, finish placement and the dbFinish jump
    /// all index into its points, with the last point taken as the finish.
    /// </summary>
    [NonSerialized]
    public static Paths paths;
    /// <summary>
    /// Flow state: "init" until the first setMode call, then "pan", "battle", "race",
    /// "flagCaptured", "resetBattle" or "finish". The start and reset methods compare against it to
    /// refuse re-entering the current state.
    /// </summary>
    public string mode = "init";
    [UnityEngine.HideInInspector]
    public CarCam cam;
    public UnityEngine.GameObject photon;
    public UnityEngine.GameObject trkMarker;
    public UnityEngine.GameObject trkObstacle;
    public UnityEngine.GameObject banner;
    [UnityEngine.HideInInspector]
    public string winningTeam;
    UnityEngine.AudioSource src_music;
    public UnityEngine.AudioClip snd_music;
    float musicVol = 0.35f;
    UnityEngine.AudioSource src_ambient;
    public UnityEngine.AudioClip snd_ambient;
    /// <summary>
    /// True only in "battle" or "race": setMode clears it on every change, and only those two cases
    /// set it again.
    /// </summary>
    [UnityEngine.HideInInspector]
    public bool gameActive;
    [UnityEngine.HideInInspector]
    public int teamRedKills;
    [UnityEngine.HideInInspector]
    public int teamRedFlags;
    [UnityEngine.HideInInspector]
    public int teamBlueKills;
    [UnityEngine.HideInInspector]
    public int teamBlueFlags;
    [UnityEngine.HideInInspector]
    public Flag flagRed;
    [UnityEngine.HideInInspector]
    public Flag flagBlue;
    [UnityEngine.HideInInspector]
    public string resultsMsg = String.Empty;
    /// <summary>
    /// Whole seconds left in the results pause of the "resetBattle" sequence. It counts down once
    /// per second to 0.
    /// </summary>
    [UnityEngine.HideInInspector]
    public int countdownToNextRound;
    [NonSerialized]
    public static string title = "MotorWars";
    [NonSerialized]
    public static string gameVersion = "2.3.0";
    [NonSerialized]
    public static int chosenCarNum = 1;
    [NonSerialized]
    public static int totalCarTypes = 2;
    [NonSerialized]
    public static String lang = String.Empty;
    /// <summary>
    /// Subtracted from the loaded scene index in Awake to get trackNum.
    /// </summary>
    [NonSerialized]
    public static int offsetLevelNum = 2;
    [NonSerialized]
    public static double totalTime = 480;
    [NonSerialized]
    public static double totalTimeRaceCountdown = 20;
    [NonSerialized]
    public static float waitBetweenBattles = 10;
    [NonSerialized]
    public static int mainMenuNum = 1;
    [NonSerialized]
    public static int numAvailableMaps;
    [NonSerialized]
    public static bool dbNetOff;
    [NonSerialized]
    public static int flagWinBonusCoef = 5;
    [NonSerialized]
    public static int curPlayerLevel;
    [NonSerialized]
    public static object sponsor;
    [NonSerialized]
    public static int totalTracks = 4;
    /// <summary>
    /// Filled by Awake for the current title; its count becomes numAvailableMaps.
    /// </summary>
    [NonSerialized]
    public static System.Collections.ArrayList levelNames;
    [NonSerialized]
    public static int speedometerVers;

    public virtual void Awake()
    {
        // Awake runs before Start, and StartGame and setMode depend on the cam, car, screens and
        // text meshes it resolves here. Most lookups are guarded, so a missing object leaves its
        // field null. cam is used unguarded, so the main camera must carry a CarCam.
        UnityEngine.MonoBehaviour.print(RuntimeServices.op_Addition("AWAKE:", title));

        // The mere presence of a "dbcarpos" object turns on the static dbNetOff flag. StartGame
        // later spawns dbCar at that spot and starts a battle.
        if (UnityEngine.GameObject.Find("dbcarpos"))
            dbNetOff = true;

        // Saved unlock progress returns to 1 only when authoring with the reset box ticked.
        // unlockLevel is read back from the same PlayerPrefs key further down.
        if (inAuthoring && dbResetUnlockLevel)
            UnityEngine.PlayerPrefs.SetInt("unlockLevel", 1);

        // Each recognised title sets the multiplayer style, the speedometer version and a fresh
        // levelNames list. With the "test" version only one test level is listed and totalTime
        // drops to 10.
        if (title == "MotorWars")
        {
            multiplayerMode = "arena";// "race" / "arena".
            speedometerVers = 2;

            levelNames = new System.Collections.ArrayList();
            if (gameVersion == "test")
            {
                levelNames.Add("TestNet");
                totalTime = 10;
            }
            else
            {
                levelNames.Add("Forest");
                levelNames.Add("City");
                levelNames.Add("Suburbs");
                levelNames.Add("Halloween");
            }
        }
        else if (title == "OffroadRage2")
        {
            multiplayerMode = "race";
            speedometerVers = 2;

            levelNames = new System.Collections.ArrayList();
            levelNames.Add("Medieval");
        }
        else if (title == "MotorSquad")
        {
            multiplayerMode = null;
            speedometerVers = 2;

            levelNames = new System.Collections.ArrayList();
            levelNames.Add("Medieval");
        }

        numAvailableMaps = levelNames.Count;
        if (UnityEngine.GameObject.Find("FinishBox"))
        {
            finishBox = (FinishBox)UnityEngine.GameObject.Find("FinishBox").GetComponent(typeof(FinishBox));
        }

        // Only the blue flag's presence is checked; the red flag is then looked up unguarded, so a
        // scene with one flag must have both.
        if (UnityEngine.GameObject.Find("flag-blue"))
        {
            flagBlue = (Flag)UnityEngine.GameObject.Find("flag-blue").GetComponent(typeof(Flag));
            flagRed = (Flag)UnityEngine.GameObject.Find("flag-red").GetComponent(typeof(Flag));
        }

        // Turns off collisions between layers 2 and 20 for the whole physics scene, not just for
        // this object.
        UnityEngine.Physics.IgnoreLayerCollision(2, 20, true);

        // Adds a looping music source at musicVol. It only starts playing when setMode enters
        // "battle" or "race".
        src_music = (UnityEngine.AudioSource)gameObject.AddComponent(typeof(UnityEngine.AudioSource));
        src_music.audio.clip = snd_music;
        src_music.audio.volume = musicVol;
        src_music.loop = true;
        // Time.timeScale is global and outlives a scene load, so setting it back to 1 undoes a
        // pause left at setPause's near-zero scale.
        UnityEngine.Time.timeScale = 1;
        // 1 means sound on and 0 muted, in step with AudioListener.pause.
        muteLevel = UnityEngine.AudioListener.pause ? 0 : 1;

        unlockLevel = UnityEngine.PlayerPrefs.GetInt("unlockLevel");
        trackNum = UnityEngine.Application.loadedLevel - offsetLevelNum;
        cam = (CarCam)UnityEngine.Camera.main.GetComponent(typeof(CarCam));

        if (UnityEngine.GameObject.Find("infoTxt"))
            infoTxt = (UnityEngine.TextMesh)UnityEngine.GameObject.Find("infoTxt").GetComponent(typeof(UnityEngine.TextMesh));
        if (UnityEngine.GameObject.Find("clockTxt"))
            clockTxt = (UnityEngine.TextMesh)UnityEngine.GameObject.Find("clockTxt").GetComponent(typeof(UnityEngine.TextMesh));

        // The sponsor logo under the camera is hidden when no sponsor object is set.
        if (sponsor == null && cam.transform.FindChild("ZaldevexLogo_plain"))
            cam.transform.FindChild("ZaldevexLogo_plain").gameObject.active = false;

        if (cam.transform.FindChild("Menu_Btn2_Continue"))
            screen_Continue = cam.transform.FindChild("Menu_Btn2_Continue").gameObject;
        if (cam.transform.FindChild("screen_bg"))
            screen_bg = cam.transform.FindChild("screen_bg").gameObject;

        if (UnityEngine.GameObject.FindGameObjectWithTag("Player"))
            car = (Car)UnityEngine.GameObject.FindGameObjectWithTag("Player").GetComponent(typeof(Car));

        if (UnityEngine.Camera.main.transform.FindChild("screen_finish"))
            screen_finish = UnityEngine.Camera.main.transform.FindChild("screen_finish").gameObject;
        if (UnityEngine.Camera.main.transform.FindChild("screen_finish_completed"))
            screen_finish_completed = UnityEngine.Camera.main.transform.FindChild("screen_finish_completed").gameObject;

        if (screen_finish)
        {
            if (screen_finish.transform.FindChild("txt_finish_rank"))
                txt_finish_rank = (UnityEngine.TextMesh)screen_finish.transform.FindChild("txt_finish_rank").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
            if (screen_finish.transform.FindChild("txt_finish_time"))
                txt_finish_time = (UnityEngine.TextMesh)screen_finish.transform.FindChild("txt_finish_time").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        }
        if (UnityEngine.Camera.main.transform.FindChild("txt_staticInfo"))
            txt_staticInfo = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("txt_staticInfo").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        if (UnityEngine.Camera.main.transform.FindChild("txt_rank"))
            txt_rank = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("txt_rank").gameObject.GetComponent(typeof(UnityEngine.TextMesh));

        // Replaces the three instruction lines with translated key hints when lang equals the
        // checked string. instTxt2 and instTxt3 must be children of instTxt1.
        if (lang == "portugeuse" && UnityEngine.Camera.main.transform.FindChild("instTxt1"))
        {
            UnityEngine.TextMesh t = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("instTxt1").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
            t.text = "M - Mute";

            UnityEngine.TextMesh t2 = (UnityEngine.TextMesh)t.transform.FindChild("instTxt2").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
            t2.text = "P - Pausa";

            UnityEngine.TextMesh t3 = (UnityEngine.TextMesh)t.transform.FindChild("instTxt3").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
            t3.text = "ESC - Sair";
        }

        // In a multiplayer mode the team stat panels start hidden; setMode shows them again on
        // entering "battle".
        if (RuntimeServices.ToBool(multiplayerMode) && UnityEngine.Camera.main.transform.FindChild("StatsRedTeam"))
        {
            showChildren(UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").gameObject, false);
            showChildren(UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").gameObject, false);
        }

        water = UnityEngine.GameObject.Find("water");

        // Give enemy cars a unique 'nameID'.
        int idnum = 0;
        // Enemies are numbered 1, 2, 3 and so on in the order the tag search returns them, but
        // only in solo play. With enemiesEnabled off, each enemy car's GameObject is destroyed
        // instead.
        foreach (Car enemy in getEnemies())
        {
            if (enemiesEnabled == true)
            {
                if (!RuntimeServices.ToBool(multiplayerMode))
                {
                    idnum += 1;
                    enemy.setID(idnum);
                }
            }
            else
            {
                UnityEngine.GameObject.Destroy(enemy.gameObject);
            }
        }
    }

    //
    public virtual Car getCarNamed(string nameID)
    {
        // Checks the player car first, then every object tagged "enemy", and returns the first Car
        // whose nameID matches. On no match it logs a warning and returns null. car must be set,
        // since its nameID is read before any search.
        if (nameID == car.nameID)
            return car;
        foreach (UnityEngine.GameObject e in UnityEngine.GameObject.FindGameObjectsWithTag("enemy"))
        {
            Car c = (Car)e.GetComponent(typeof(Car));
            if (c.nameID == nameID)
            {
                return c;
            }
        }
        UnityEngine.MonoBehaviour.print(RuntimeServices.op_Addition("WARNING:  could not find car named:", nameID));
        return null;
    }

    //
    public virtual UnityScript.Lang.Array getEnemies()
    {
        // Builds a new array on every call by searching the scene for the "enemy" tag, so it
        // reflects cars spawned or destroyed since the last call.
        UnityScript.Lang.Array enemies = new UnityScript.Lang.Array(new object[] { });
        foreach (UnityEngine.GameObject e in UnityEngine.GameObject.FindGameObjectsWithTag("enemy"))
        {
            Car c = (Car)e.GetComponent(typeof(Car));
            enemies.push(c);
        }
        return enemies;
    }


    public virtual void Start()
    {
        // Without isPlayLevel the scene stops after Awake and no game flow begins.
        if (isPlayLevel)
        {
            StartGame();
        }
    }
    //

    public virtual void StartGame()
    {
        // Relies on Awake's lookups: cam always, car for dbFinish, and finishBox when markers are
        // generated. paths is built first because the marker, finish placement and dbFinish steps
        // all read paths.points.
        UnityEngine.MonoBehaviour.print("Game:Start()");

        paths = new Paths(trackNum);
        UnityEngine.MonoBehaviour.print(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Game.Start trackNum=", trackNum), " unlockLevel="), unlockLevel), "  paths:"), paths));

        // The lens flare stays off until StartBattle switches it back on.
        if (cam.transform.FindChild("LensFlare"))
            cam.transform.FindChild("LensFlare").GetComponent("LensFlare").active = false;

        // ============================================ (beginning of) TRACK MARKERS FOR DEBUGGING =======================================

        if (generateMarkers && (paths.points.length != 0) && trackNum >= 2)
        {
            // ------------------------------
            // spawn a track marker every x segments
            int i;
            Point pathPoint = null;
            // Places a pair of markers at every third path point, 40 units to either side along
            // the point's right axis. The bound stops three short of the end, so with 10 points
            // markers go at indices 0, 3 and 6.
            for (i = 0; i < (paths.points.length - 3); i += 3)
            {
                pathPoint = (Point)paths.points[i];
                UnityEngine.GameObject marker = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(trkMarker, pathPoint.position, pathPoint.rotation);
                marker.transform.position = marker.transform.position + (marker.transform.right * 40);

                marker = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(trkMarker, pathPoint.position, pathPoint.rotation);
                marker.transform.position = marker.transform.position - (marker.transform.right * 40);
            }

            // ------------------------------
            // spawn an obsticle at some points
            if (trkObstacle)
            {
                // Puts an obstacle at every 20th point. It is shifted along its right axis by
                // Random.value*2-2 (a value from -2 to 0), lifted 1 unit, given a random
                // whole-degree yaw from 0 to 359, then rolled 90 degrees.
                for (i = 0; i < (paths.points.length - 20); i += 20)
                {
                    pathPoint = (Point)paths.points[i];
                    UnityEngine.GameObject ob = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(trkObstacle, pathPoint.position, UnityEngine.Quaternion.identity);
                    ob.transform.position = ob.transform.position + (ob.transform.right * ((UnityEngine.Random.value * 2) - 2));
                    UnityEngine.Vector3 obPos = ob.transform.position;
                    obPos.y = obPos.y + 1;
                    ob.transform.position = obPos;

                    UnityEngine.Vector3 e2 = ob.transform.eulerAngles;
                    e2.y = UnityEngine.Random.Range(0, 360);
                    ob.transform.eulerAngles = e2;

                    UnityEngine.Vector3 e3 = ob.transform.eulerAngles;
                    e3.z = 90;
                    ob.transform.eulerAngles = e3;
                }
            }

            // ----------------------------------
            // plant the banner and make it custom opions block hight...
            float finishBoxY = finishBox.transform.position.y;
            // Moves the finish box onto the last path point and turns it to match. It keeps the
            // height saved beforehand in finishBoxY. The banner is spawned at the box and sunk 15
            // units.
            Point p = (Point)paths.points[paths.points.length - 1];
            finishBox.transform.position = p.position;
            finishBox.transform.rotation = p.rotation;
            UnityEngine.Vector3 finishPos = finishBox.transform.position;
            finishPos.y = finishBoxY;
            finishBox.transform.position = finishPos;
            UnityEngine.GameObject bannerObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(banner, finishBox.transform.position, finishBox.transform.rotation);
            UnityEngine.Vector3 bannerPos = bannerObj.transform.position;
            bannerPos.y = bannerPos.y - 15;
            bannerObj.transform.position = bannerPos;
        }

        // ============================================ (end of) TRACK MARKERS =======================================


        showChildren(screen_finish, false);
        // Shows the title, background and continue screens and hides the finish screen. setMode
        // hides title and background again on entering "battle" or "race".
        showChildren(screen_title, true);
        showChildren(screen_bg, true);
        showChildren(screen_Continue, true);

        // dev mode for enabling quickly jumping forther down a track and the results screen as well
        if (dbFinish)
        {
            // Debug jump that sets both the lap-progress and current-path counters five points
            // before the path end, e.g. index 95 of 100.
            int bnum = paths.points.length - 5;
            car.pcPathsMetCurLap = bnum;
            car.pCurPathNum = bnum;
        }

        // Offline test path: replaces car with a dbCar at the marker's pose, aims the camera at it
        // and starts a battle. Because multiplayerMode is cleared here, the solo block below also
        // runs.
        if (dbNetOff && UnityEngine.GameObject.Find("dbcarpos"))
        {
            multiplayerMode = null;
            car = (Car)UnityEngine.Object.Instantiate(dbCar, UnityEngine.GameObject.Find("dbcarpos").transform.position, UnityEngine.GameObject.Find("dbcarpos").transform.rotation);
            car.isPlayer = true;

            cam.target = car.rigidbody;
            StartBattle();
        }

        // solo play
        if (RuntimeServices.EqualityOperator(multiplayerMode, null))
        {
            // Solo play spawns three dbCar instances, each marked as player and placed by initPos.
            // Only the first becomes car and the camera target. The other two are moved 8 units
            // either way along this object's right axis, then the race coroutine starts.
            car = (Car)UnityEngine.Object.Instantiate(dbCar, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity);
            car.isPlayer = true;

            car.initPos();

            cam.target = car.rigidbody;


            Car q = (Car)UnityEngine.Object.Instantiate(dbCar, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity);
            q.isPlayer = true;
            q.initPos();

            q.transform.position = q.transform.position + (transform.right * 8);

            Car qa = (Car)UnityEngine.Object.Instantiate(dbCar, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity);
            qa.isPlayer = true;
            qa.initPos();

            qa.transform.position = qa.transform.position + (transform.right * -8);

            StartCoroutine_Auto(this.startRace());
        }
    }


    //
    public virtual void updateTeamStats()
    {
        // Writes the four team counters into the Kills and Flags text meshes under the camera's
        // red and blue stat panels, which must exist. It then sends an updateTeamStats message to
        // the player car's GameObject.
        UnityEngine.TextMesh t = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").FindChild("Kills").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        t.text = RuntimeServices.op_Addition("Kills: ", teamRedKills);

        UnityEngine.TextMesh t2 = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").FindChild("Flags").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        t2.text = RuntimeServices.op_Addition("Flags: ", teamRedFlags);

        UnityEngine.TextMesh t3 = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").FindChild("Kills").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        t3.text = RuntimeServices.op_Addition("Kills: ", teamBlueKills);

        UnityEngine.TextMesh t4 = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").FindChild("Flags").gameObject.GetComponent(typeof(UnityEngine.TextMesh));
        t4.text = RuntimeServices.op_Addition("Flags: ", teamBlueFlags);

        car.gameObject.SendMessage("updateTeamStats");
    }

    //
    public virtual void StartBattle()
    {
        // Refuses while already in "battle". Otherwise it hides the start logo, re-enables the
        // lens flare StartGame switched off, enters "battle", and stops the ambient loop that
        // "pan" created, if one exists.
        if (mode == "battle")
        {
            UnityEngine.MonoBehaviour.print("WARNING: startBattle() called while battle is current mode!  ABORTing");
        }
        else
        {
            UnityEngine.MonoBehaviour.print("Game: StartBattle()");
            if (cam.transform.FindChild("logo_quadaria"))
                cam.transform.FindChild("logo_quadaria").gameObject.active = false;
            if (cam.transform.FindChild("LensFlare"))
                cam.transform.FindChild("LensFlare").GetComponent("LensFlare").active = true;

            StartCoroutine_Auto(setMode("battle"));
            if (src_ambient)
                src_ambient.audio.Stop();
        }
    }

    //
    public virtual void resetBattle()
    {
        // Starts the results sequence in setMode. A second call during that sequence is refused,
        // so its countdown is not restarted.
        if (mode == "resetBattle")
            UnityEngine.MonoBehaviour.print("WARNING:resetRound() called while round is already current mode!  ABORTing");
        else
            StartCoroutine_Auto(this.setMode("resetBattle"));
    }
    //
    public virtual void beginNextBattle()
    {
        // Runs at the end of the "resetBattle" sequence. It unfreezes the player, hides the static
        // message, resets the flags and re-enters "battle" via resetRound, then sends
        // resetBattleStats and resetClock to the car.
        car.stopFreezeMode();

        showChildren(txt_staticInfo.gameObject, false);

        UnityEngine.MonoBehaviour.print("NEXT ROUND!!! beginNextBattle() ");
        resetRound();

        car.gameObject.SendMessage("resetBattleStats");
        car.gameObject.SendMessage("resetClock");
    }

    //
    public virtual void resetRound()
    {
        UnityEngine.MonoBehaviour.print("resetRound");
        // Refuses when already in "battle", the mode it enters. Both flags are found by name
        // without checks, so both must exist.
        if (mode == "battle")
        {
            UnityEngine.MonoBehaviour.print("WARNING:resetRound() called while round is already current mode!  ABORTing");
        }
        else
        {
            Flag fl2 = (Flag)UnityEngine.GameObject.Find("flag-blue").GetComponent(typeof(Flag));
            fl2.reset();

            Flag fl1 = (Flag)UnityEngine.GameObject.Find("flag-red").GetComponent(typeof(Flag));
            fl1.reset();

            StartCoroutine_Auto(setMode("battle"));
        }
    }

    //
    public virtual IEnumerator startRace()
    {
        // Refuses if already racing. The "race" case of setMode has no yield, so it finishes
        // before startTime is taken.
        if (mode == "race")
        {
            UnityEngine.MonoBehaviour.print("WARNING:StartRace() called while race is already current mode!  ABORTing");
            yield break;
        }
        StartCoroutine_Auto(this.setMode("race"));
        startTime = UnityEngine.Time.time;
        // Ticks every 0.05 s until mode becomes "finish", refreshing the clock and the rank text
        // when they exist.
        while (mode != "finish")
        {
            if (clockTxt)
            {
                //add clock
                elapsedTime = UnityEngine.Time.time - startTime;

                // Formats elapsed time as minutes:seconds:hundredths with two-digit padding. E.g.
                // 75.437 s gives floor(7543.7)%100 = 43 hundredths, minutes floor(75/60) = 1,
                // seconds 75%60 = 15, shown as "01:15:43".
                float ms = UnityEngine.Mathf.Floor((float)(elapsedTime * 100)) % 100;
                float seconds = UnityEngine.Mathf.Floor((float)elapsedTime);
                float minutes = seconds / 60;
                seconds %= 60;
                string sm = UnityEngine.Mathf.FloorToInt(minutes).ToString();
                string ss = UnityEngine.Mathf.FloorToInt(seconds).ToString();
                string sms = UnityEngine.Mathf.FloorToInt(ms).ToString();
                if (sm.Length < 2) { sm = RuntimeServices.op_Addition("0", sm); }
                if (ss.Length < 2) { ss = RuntimeServices.op_Addition("0", ss); }
                if (sms.Length < 2) { sms = RuntimeServices.op_Addition("0", sms); }
                string tf = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(sm, ":"), ss), ":"), sms);
                clockTxt.text = tf;
            }
            if (txt_rank)
                updateRankTxt();
            // WaitForSeconds runs on scaled time, so under setPause's near-zero timeScale this
            // loop nearly stops and the clock holds.
            yield return new UnityEngine.WaitForSeconds(0.05f);
        }
    }

    public virtual void updateRankTxt()
    {
        // Rank starts at 1 and gains one for each enemy ahead: more laps, or the same lap with a
        // higher path index, or the same lap and index while positioned in front of the player
        // (positive local z). E.g. two enemies ahead gives "3rd". Null entries are logged and
        // skipped.
        int rank = 1;
        foreach (Car c in getEnemies())
        {
            if (c == null)
            {
                UnityEngine.MonoBehaviour.print("WARNING!!:  enemy is NULL!");
            }
            else if (c.pCurLap > car.pCurLap)
            {
                rank += 1;
            }
            else if (c.pCurLap == car.pCurLap)
            {
                if (c.pCurPathNum > car.pCurPathNum)
                {
                    rank += 1;
                }
                else if (c.pCurPathNum == car.pCurPathNum)
                {
                    UnityEngine.Vector3 res = car.transform.InverseTransformPoint(c.transform.position);
                    if (res.z > 0)
                    {
                        rank += 1;
                    }
                }
            }
        }

        if (rank == 1)
        {
            txt_rank.text = "1st";
        }
        else if (rank == 2)
        {
            txt_rank.text = "2nd";
        }
        else if (rank == 3)
        {
            txt_rank.text = "3rd";
        }
        else
        {
            // Every rank past 3 gets "th", e.g. 4 becomes "4th".
            txt_rank.text = RuntimeServices.op_Addition(rank, "th");
        }
    }

    //
    public virtual void showChildren(UnityEngine.GameObject obj, bool b)
    {
        // Toggles rendering and collision on obj itself, but only rendering on its children and
        // grandchildren, two levels deep. Each child and grandchild needs a renderer. A null obj
        // returns at once, so optional screens that were never found can be passed freely.
        if (obj == null)
            return;

        if (obj.renderer)
            obj.renderer.enabled = b;
        if (obj.collider)
            obj.collider.enabled = b;

        for (int i = 0; i < obj.transform.GetChildCount(); i++)
        {
            UnityEngine.Transform k = obj.transform.GetChild(i);
            k.renderer.enabled = b;
            for (int j = 0; j < k.transform.GetChildCount(); j++)
            {
                UnityEngine.Transform l = k.transform.GetChild(j);
                l.renderer.enabled = b;
            }
        }
    }

    //
    public virtual void flagCaptured()
    {
        // setMode runs up to its 1.5 s wait before returning. So when the flags are dropped, mode
        // is already "flagCaptured" and the player is frozen.
        StartCoroutine_Auto(this.setMode("flagCaptured"));
        dropAllFlags();
    }
    //
    public virtual void dropAllFlags()
    {
        // myself

        if (car.flagAttached)
        {
            // Each holder's flagAttached is cleared after its drop, so no car keeps pointing at a
            // dropped flag.
            car.flagAttached.drop();
            car.flagAttached = null;
        }

        // enemies
        foreach (Car c in getEnemies())
        {
            if (c.flagAttached)
            {
                c.flagAttached.drop();
                c.flagAttached = null;
            }
        }
    }

    //
    public virtual IEnumerator setMode(string newMode)
    {
        // Every change first clears paused and gameActive, sends updateMode to the player car and
        // resets its gun, so car and car.gun must be set. The "flagCaptured" and "resetBattle"
        // cases wait inside this coroutine, and other setMode calls can change mode during those
        // waits.
        mode = newMode;
        paused = false;
        gameActive = false;
        UnityEngine.MonoBehaviour.print(RuntimeServices.op_Addition("Game.newmode=", mode));

        car.gameObject.SendMessage("updateMode", mode);		//Alert the car of mode change...
        car.gun.reset();

        switch (mode)
        {
            case "pan":
                if (UnityEngine.Camera.main.transform.Find("MGlogo") && !RuntimeServices.EqualityOperator(sponsor, "portal.example"))
                    cam.transform.Find("MGlogo").gameObject.active = false;

                // Each entry into "pan" adds another AudioSource component for the looping ambient
                // track; StartBattle stops it.
                src_ambient = (UnityEngine.AudioSource)gameObject.AddComponent(typeof(UnityEngine.AudioSource));
                src_ambient.audio.clip = snd_ambient;
                src_ambient.audio.Play();
                src_ambient.loop = true;

                showChildren(speedometer, false);
                showChildren(screen_Continue, true);
                break;
            case "battle":
                // Battle shows the team panels if the camera has them, starts the music and stamps
                // the car's timeOfLastActivity with the current time.
                gameActive = true;
                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = false;

                showChildren(screen_title, false);
                showChildren(screen_bg, false);

                if (UnityEngine.Camera.main.transform.FindChild("StatsRedTeam"))
                {
                    showChildren(UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").gameObject, true);
                    showChildren(UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").gameObject, true);
                }

                src_music.audio.Play();
                car.timeOfLastActivity = UnityEngine.Time.time;

                break;

            case "race":
                // Race turns on the speedometer, clock and rank text and turns off the team
                // panels.
                UnityEngine.MonoBehaviour.print("Game->Mode->RACE!!!");
                gameActive = true;

                showChildren(speedometer, true);
                if (clockTxt)
                    showChildren(clockTxt.gameObject, true);
                if (txt_rank)
                    showChildren(txt_rank.gameObject, true);

                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = false;

                showChildren(screen_title, false);
                showChildren(screen_bg, false);
                if (UnityEngine.Camera.main.transform.FindChild("StatsRedTeam"))
                {
                    showChildren(UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").gameObject, false);
                    showChildren(UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").gameObject, false);
                }

                src_music.audio.Play();
                car.timeOfLastActivity = UnityEngine.Time.time;
                break;

            case "flagCaptured":
                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = true;
                showChildren(txt_staticInfo.gameObject, true);
                txt_staticInfo.text = "Flag has been captured!";
                // The player stays frozen for 1.5 s of scaled time while the capture message
                // shows.
                car.startFreezeMode();
                yield return new UnityEngine.WaitForSeconds(1.5f);
                car.stopFreezeMode();
                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = false;

                if (mode == "flagCaptured")	//flagCaptured
                {				//then we are here due to a timeout to the flagCaptured allert.  and not from a chNGE to a new mode
                    if (car)
                        car.gameObject.SendMessage("nextRound");		//nextRound...
                }
                else{
                    UnityEngine.MonoBehaviour.print(RuntimeServices.op_Addition(RuntimeServices.op_Addition("After the flagCaptured freezeMode, we are now in:", mode), " mode, so we abort calling nextRound()"));

                }
                break;
            case "resetBattle":
                UnityEngine.MonoBehaviour.print("--BEGIN mode resetBattle!");

                // Flags are dropped and the car gets addMyHonorPoints before the winner is chosen.
                dropAllFlags();

                car.gameObject.SendMessage("addMyHonorPoints");
                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = true;

                showChildren(screen_bg, true);
                showChildren(UnityEngine.Camera.main.transform.FindChild("StatsRedTeam").gameObject, true);
                showChildren(UnityEngine.Camera.main.transform.FindChild("StatsBlueTeam").gameObject, true);

                // Flags decide first; kills only break a flag tie. E.g. 2 flags each, with blue on
                // 5 kills and red on 3, gives blue. Equal flags and kills leave winningTeam null,
                // which skips the fireworks.
                if (teamRedFlags > teamBlueFlags)
                {
                    winningTeam = "red";
                    resultsMsg = "Team RED Wins! (x2 XP)";
                }
                else if (teamBlueFlags > teamRedFlags)
                {
                    winningTeam = "blue";
                    resultsMsg = "Team BLUE Wins! (x2 XP)";
                }
                else if (teamBlueKills > teamRedKills)
                {
                    winningTeam = "blue";
                    resultsMsg = "BLUE Won most Kills! (x2 XP)";
                }
                else if (teamRedKills > teamBlueKills)
                {
                    winningTeam = "red";
                    resultsMsg = "RED Won most Kills! (x2 XP)";
                }
                else
                {
                    winningTeam = null;
                    resultsMsg = "It's a TIE!";
                }

                car.startFreezeMode();
                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = true;

                if (!String.IsNullOrEmpty(winningTeam))
                    ((FinishBox)UnityEngine.GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", winningTeam)).transform.FindChild("Fireworks").GetComponent(typeof(FinishBox))).activate();

                // waitBetweenBattles is truncated to whole seconds, so 10 gives ten one-second
                // waits. Other scripts can read the remaining count.
                countdownToNextRound = (int)waitBetweenBattles;
                while (countdownToNextRound > 0)
                {
                    yield return new UnityEngine.WaitForSeconds(1);
                    countdownToNextRound--;
                }

                if (!String.IsNullOrEmpty(winningTeam))
                    ((FinishBox)UnityEngine.GameObject.Find(RuntimeServices.op_Addition("BaseTeam-", winningTeam)).transform.FindChild("Fireworks").GetComponent(typeof(FinishBox))).reset();

                if (cam.transform.Find("MGlogo"))
                    cam.transform.Find("MGlogo").gameObject.active = false;
                car.stopFreezeMode();
                // beginNextBattle leads through resetRound back into "battle". resetRound's guard
                // passes because mode is still "resetBattle" here.
                beginNextBattle();
                break;
            case "finish":
                // Only multiplayer acts here, calling finish on the finish box if present. The
                // solo finish screen is animated by Update.
                if (RuntimeServices.ToBool(multiplayerMode))
                {
                    UnityEngine.MonoBehaviour.print("TODO:  show results!");

                    if (finishBox)
                        finishBox.finish();
                }
                break;
        }
    }

    //
    public virtual void setPause(bool b)
    {
        // Shows or hides the txt_paused text under the main camera, which must exist. While
        // paused, timeScale is 0.00001 instead of 1, so scaled time, physics and WaitForSeconds
        // all slow by that factor.
        paused = b;
        UnityEngine.TextMesh t = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("txt_paused").GetComponent(typeof(UnityEngine.TextMesh));
        t.gameObject.active = b;
        if (paused)
            UnityEngine.Time.timeScale = 0.00001f;
        else
            UnityEngine.Time.timeScale = 1;
    }

    //
    public virtual void Update()
    {
        // Keyboard exit and pause apply only in solo play.
        if (!RuntimeServices.ToBool(multiplayerMode))
        {
            // Escape returns to the "Splash" scene only outside full screen. The pause is lifted
            // first so the next scene does not start at the slowed timeScale.
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Escape) && UnityEngine.Screen.fullScreen == false)
            { // if the Escape key is pressed, exit.
                setPause(false);
                UnityEngine.Application.LoadLevel("Splash");
            }

            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.P))
            {
                UnityEngine.TextMesh t = (UnityEngine.TextMesh)UnityEngine.Camera.main.transform.FindChild("txt_paused").GetComponent(typeof(UnityEngine.TextMesh));
                if (!paused)
                {
                    // P pauses only during "race" or "battle". In any other mode it resumes, and
                    // when already paused it resumes.
                    if (mode == "race")
                    {
                        setPause(true);
                    }
                    else if (mode == "battle")
                    {
                        setPause(true);
                    }
                    else
                    {
                        setPause(false);
                    }
                }
                else
                {
                    setPause(false);
                }
            }
        }

        // Authoring shortcut: F sends flagWon to the player car, except while a capture is already
        // being shown.
        if (inAuthoring && UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.F) && mode != "flagCaptured")
        {		//FLAG
            car.gameObject.SendMessage("flagWon");
        }


        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.M))
        {
            // Each press toggles: 0 (muted) unmutes, 1 (sound on) mutes.
            if (muteLevel == 0)
            {
                muteLevel = 1;
                UnityEngine.AudioListener.pause = false;
                UnityEngine.AudioListener.volume = 1;
            }
            else
            {
                muteLevel = 0;
                UnityEngine.AudioListener.pause = true;
                UnityEngine.AudioListener.volume = 0;
            }
        }


        // Solo finish: each frame the finish screen rises 0.04 local units until its y reaches
        // 0.26; from y -2 that takes 57 frames. On those frames, while the finish screen's y is
        // above -1, the completed screen rises 0.2 as well. screen_finish must be set.
        if (mode == "finish")
        {
            if (RuntimeServices.ToBool(multiplayerMode))
                return;

            if (!(screen_finish.transform.localPosition.y >= 0.26f))
            {
                UnityEngine.Vector3 finishPos = screen_finish.transform.localPosition;
                finishPos.y = finishPos.y + .04f;
                screen_finish.transform.localPosition = finishPos;

                if (screen_finish_completed)
                {
                    if (!(screen_finish.transform.localPosition.y <= -1))
                    {
                        UnityEngine.Vector3 completedPos = screen_finish_completed.transform.localPosition;
                        completedPos.y = completedPos.y + .2f;
                        screen_finish_completed.transform.localPosition = completedPos;
                    }
                }
            }
        }

    }


    /// <summary>
    /// Scans every GameObject FindObjectsOfType returns and keeps those on the given layer. Returns
    /// null, not an empty array, when none match.
    /// </summary>
    public static UnityEngine.GameObject[] FindGameObjectsWithLayer(int layer)
    {
        UnityEngine.GameObject[] goArray = (UnityEngine.GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.GameObject));
        System.Collections.Generic.List<UnityEngine.GameObject> goList = new System.Collections.Generic.List<UnityEngine.GameObject>();

        for (int i = 0; i < goArray.Length; i++)
            if (goArray[i].layer == layer)
                goList.Add(goArray[i]);
        return goList.Count == 0 ? null : goList.ToArray();
    }


    /// <summary>
    /// Announces the lap with inform: "Lap 2 of 3" for laps before the last, "Final Lap!" on the
    /// last, and nothing for a number past totalLaps.
    /// </summary>
    public virtual void setLap(int num)
    {
        if (num > totalLaps)
        {
            return;
        }
        else if (num == totalLaps)
        {
            inform("Final Lap!");
        }
        else
        {
            inform(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Lap ", num), RuntimeServices.op_Addition(" of ", totalLaps)));
        }
    }


    //
    public virtual IEnumerator inform(String txt, float dur, UnityEngine.Color clr)
    {
        // Stacks messages: every existing informTxt-tagged text moves up 0.3. A clone of infoTxt
        // then appears 0.3 below the template, under the same parent, at 0.8 scale and in clr. Its
        // tag lets later calls push it up in turn. infoTxt must have been found in Awake.
        float ySpacing = 0.3f;
        Int32 j = 0;
        UnityEngine.GameObject[] gs = UnityEngine.GameObject.FindGameObjectsWithTag("informTxt");
        Int32 len = gs.Length;
        while (j < len)
        {
            UnityEngine.Vector3 v = gs[j].transform.localPosition;
            v.y = v.y + ySpacing;
            gs[j].transform.localPosition = v;
            j = j + 1;
        }

        UnityEngine.TextMesh informTxt = (UnityEngine.TextMesh)UnityEngine.Object.Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation);
        UnityEngine.Vector3 informPos = informTxt.transform.localPosition;
        informPos.y = informPos.y - ySpacing;
        informTxt.transform.localPosition = informPos;

        informTxt.transform.parent = infoTxt.transform.parent;
        informTxt.gameObject.active = true;
        UnityEngine.Color c = informTxt.renderer.material.color;
        c.a = 100;
        informTxt.renderer.material.color = c;
        informTxt.transform.localScale = new UnityEngine.Vector3(.8f, .8f, .8f);

        informTxt.text = txt;
        informTxt.renderer.material.color = clr;
        informTxt.tag = "informTxt";

        // Holds the message for twice dur seconds, e.g. 2 s for the one-argument overload.
        yield return new UnityEngine.WaitForSeconds(dur * 2);

        // Then every 0.02 s both alpha and scale shrink by 10% until the scale's magnitude is 0.1
        // or less, at which point the clone is destroyed. From a uniform 0.8 scale (magnitude
        // about 1.39) that takes 25 shrink steps.
        while (true)
        {
            if (!(informTxt.renderer.material.color.a <= 0))
            {
                UnityEngine.Color fade = informTxt.renderer.material.color;
                fade.a = fade.a * .9f;
                informTxt.renderer.material.color = fade;
            }

            if (!(informTxt.transform.localScale.magnitude <= .1f))
            {
                informTxt.transform.localScale = (informTxt.transform.localScale) * .9f;
            }
            else
            {
                UnityEngine.Object.Destroy(informTxt.gameObject);
                break;
            }
            yield return new UnityEngine.WaitForSeconds(.02f);
        }
    }


    //
    public virtual void inform(String txt, int dur)
    {
        // Starts the fading-text coroutine in white; the int dur converts to its float parameter.
        StartCoroutine_Auto(this.inform(txt, dur, UnityEngine.Color.white));
    }


    //
    public virtual void inform(String txt)
    {
        StartCoroutine_Auto(this.inform(txt, 1, UnityEngine.Color.white));
    }
    //


    public static int calcLevel(int xp)
    {
        // Level grows with the square root of XP as floor(sqrt(xp)/5). So 24 XP or less is level
        // 0, 25 is level 1, 100 is level 2 and 225 is level 3.
        return UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Sqrt(xp) / 5);
    }
    //

    public static int calcXPNeededForNextLevel(int xp)
    {
        // Steps up one XP at a time and returns the total XP at which the level first rises, not
        // the amount still missing. E.g. 100 XP (level 2) returns 225.
        int c = calcLevel(xp);
        int t = c; int return_xp = xp;
        while (t == c)
            t = calcLevel(return_xp = return_xp + 1);
        return return_xp;
    }
    public virtual void Main()
    {
    }


}//end class
