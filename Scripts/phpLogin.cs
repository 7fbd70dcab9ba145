using UnityEngine;
using System.Collections;



/// <summary>
/// What the login screen leaves for the managers: whether the player is a guest, the session hash
/// and login sent with every save, the player's honor points, and the address saves are posted to.
/// </summary>
public class phpLogin : MonoBehaviour
{
	public static bool isGuest;
	public static string hash = "";
	public static string formLogin = "";
	public static int honorPoints;
	
	// The player-record service on this machine (its default port).
	public static string URL_playerUpdate = "http://127.0.0.1:8790/playerUpdate";
}
