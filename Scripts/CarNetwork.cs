using UnityEngine;
using System.Collections;

/// <summary>
/// The networked car's receiver of the messages that Game, Car, Gun, Rocket and the managers send
/// to the player's car. What every client must see goes out through photonView.RPC; the master
/// client keeps the mode and the team counts in the room's properties.
/// </summary>
[System.Serializable
]
public class CarNetwork : Photon.MonoBehaviour
{
	private Game g;
	private Car car;
	private GameManagerBraretia gmBraretia;
	private GameManagerRace gmRace;

	public void Awake(){
		
		// Found here, not in Start: the manager's StartGame already messages the car right after
		// it is instantiated.
		g = (Game)FindObjectOfType(typeof(Game));
		car = (Car)GetComponent(typeof(Car));
		gmBraretia = FindObjectOfType(typeof(GameManagerBraretia)) as GameManagerBraretia;
		gmRace = FindObjectOfType(typeof(GameManagerRace)) as GameManagerRace;
	}

	public void Start(){
		
		if (photonView == null || photonView.owner == null){		//not a networked car
			return;
		}
		
		// The managers find a player's car as its ID followed by "000", e.g. ID 3 gives "3000".
		car.nameID = photonView.owner.ID + "000";
		car.nickname = photonView.owner.name;
		
		if (photonView.owner.customProperties["honorPoints"] != null){
			car.assignLevel(int.Parse((string)photonView.owner.customProperties["honorPoints"]));
		}
		
		if (!photonView.isMine){
			car.isNetEnemy = true;
			car.isPlayer = false;
			gameObject.tag = "enemy";
			
			if (photonView.owner.customProperties["teamName"] != null){
				car.assignTeam((string)photonView.owner.customProperties["teamName"]);
			}
		}
	}

	//the manager this level holds
	void setMyCustomProp(string propName, string propValue){
		if (gmBraretia) gmBraretia.setMyCustomProp(propName, propValue);
		else if (gmRace) gmRace.setMyCustomProp(propName, propValue);
	}

	//=================================== messages from Game, Car, Gun, Rocket and the managers

	public void updateMode(string mode){
		
		if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient){
			PhotonNetwork.room.customProperties["curMode"] = mode;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
		}
	}

	public void startRace(){
		photonView.RPC("netStartRace", PhotonTargets.All);
	}

	public void resetBattle(){
		photonView.RPC("netResetBattle", PhotonTargets.All);
	}

	public void nextRound(){
		photonView.RPC("netNextRound", PhotonTargets.All);
	}

	public void flagWon(){
		photonView.RPC("netFlagWon", PhotonTargets.All);
	}

	public void flagGrab(){
		photonView.RPC("netFlagGrab", PhotonTargets.Others);
	}

	//list: attacker, victim, damage (negative health)
	public void doDamage(ArrayList list){
		photonView.RPC("netDoDamage", PhotonTargets.All, ((Car)list[0]).nameID, ((Car)list[1]).nameID, (float)list[2]);
	}

	public void netSelfDestruct(object msg){
		photonView.RPC("netExplode", PhotonTargets.Others, "" + msg);
	}

	//list: the shooter
	public void showFire(ArrayList list){
		photonView.RPC("netShowFire", PhotonTargets.Others);
	}

	public void updateTeamStats(){
		
		if (PhotonNetwork.room != null && PhotonNetwork.isMasterClient){
			Hashtable props = PhotonNetwork.room.customProperties;
			props["blueKills"] = g.teamBlueKills;
			props["redKills"] = g.teamRedKills;
			props["blueFlags"] = g.teamBlueFlags;
			props["redFlags"] = g.teamRedFlags;
			PhotonNetwork.room.SetCustomProperties(props);
		}
	}

	public IEnumerator addMyHonorPoints(){
		
		// Game decides the winning team right after sending this, in the same frame.
		yield return 0;
		
		// The results screen's rule: kills + flags x flagWinBonusCoef, doubled for the winners.
		int xp = car.killsWon + car.flagsWon * Game.flagWinBonusCoef;
		if (car.teamName == g.winningTeam){
			xp += xp;
		}
		phpLogin.honorPoints += xp;
		car.assignLevel(phpLogin.honorPoints);
		
		if (gmBraretia) gmBraretia.StartCoroutine(gmBraretia.savePlayerData());
		else if (gmRace) gmRace.StartCoroutine(gmRace.savePlayerData());
	}

	public void resetBattleStats(){
		
		g.teamRedKills = 0;
		g.teamBlueKills = 0;
		g.teamRedFlags = 0;
		g.teamBlueFlags = 0;
		
		if (gmBraretia) gmBraretia.resetMyProps();
		else if (gmRace) gmRace.resetMyProps();
		setMyCustomProp("honorPoints", "" + phpLogin.honorPoints);		//the next results start from it
		
		g.updateTeamStats();
	}

	public void resetClock(){
		
		g.startTime = 0;		//the clock takes a new start time
		if (gmBraretia) gmBraretia.startClock();
	}

	//=================================== RPCs, run on this car on the clients reached

	[RPC]
	void netStartRace(){
		g.StartCoroutine_Auto(g.startRace());
	}

	[RPC]
	void netResetBattle(){
		g.resetBattle();
	}

	[RPC]
	void netNextRound(){
		g.resetRound();
	}

	[RPC]
	void netFlagWon(){
		
		car.flagsWon++;
		if (car.teamName == "red"){
			g.teamRedFlags++;
		}else{
			g.teamBlueFlags++;
		}
		g.winningTeam = car.teamName;
		
		g.updateTeamStats();
		
		if (car.flagAttached){		//another client's capture: its flag stands on its base here too
			car.flagAttached.attachTo(GameObject.Find("BaseTeam-" + car.teamName));
			car.flagAttached = null;
		}
		g.flagCaptured();
		
		if (photonView.isMine){
			setMyCustomProp("flagsWon", "" + car.flagsWon);
		}
	}

	[RPC]
	void netFlagGrab(){
		
		Flag flag = (car.enemyTeamName == "red") ? g.flagRed : g.flagBlue;
		flag.attachTo(car);
		car.flagAttached = flag;
	}

	[RPC]
	void netDoDamage(string attackerID, string victimID, float dmg){
		
		Car attacker = g.getCarNamed(attackerID);
		Car victim = g.getCarNamed(victimID);
		if (attacker == null || victim == null){
			return;
		}
		
		bool wasAlive = victim.health > 0;
		victim.addHealth(dmg);
		
		if (wasAlive && victim.health <= 0){			//this hit killed it
			attacker.killsWon++;
			if (attacker.teamName == "red"){
				g.teamRedKills++;
			}else{
				g.teamBlueKills++;
			}
			
			if (photonView.isMine){
				setMyCustomProp("killsWon", "" + attacker.killsWon);
			}
			
			g.updateTeamStats();
			g.inform(attacker.nickname + " destroyed " + victim.nickname);
		}
	}

	[RPC]
	void netExplode(string msg){
		car.explode();
		g.inform(car.nickname + " " + msg);
	}

	[RPC]
	void netShowFire(){
		car.gun.showFire(null);
	}

	public void Main(){
	}
}
