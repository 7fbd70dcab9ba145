using UnityEngine;
using System.Collections;



/// <summary>
/// The lobby's choices, read by the managers once the level has loaded: host a new room or join one,
/// the room's name and the chosen level.
/// </summary>
public class MainMenuBraretia : Photon.MonoBehaviour
{
	public static bool pIsHost;
	public static string pRoomName = "";
	public static string pLevelName = "";
}
