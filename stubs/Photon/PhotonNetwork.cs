// Stands in for Photon Unity Networking's PhotonNetwork: one local client of a game server whose
// rooms are kept in this process. Room callbacks reach every MonoBehaviour on a later frame, as the
// server's answer would.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PhotonNetwork
{
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<string> callbacks = new List<string>();
	static PhotonHandler handler;
	static float connectedAt;

	public static bool connected { get; private set; }
	public static PhotonPlayer player { get; private set; } = new PhotonPlayer("");
	public static Room room { get; private set; }

	/// <summary>Every RPC method name sent to other clients (none is here to run it).</summary>
	public static readonly List<string> sentRPCs = new List<string>();

	public static string playerName { get { return player.name; } set { player.name = value; } }

	/// <summary>The server clock in seconds: unscaled time since connecting.</summary>
	public static double time { get { return connected ? Time.realtimeSinceStartup - connectedAt : 0; } }

	public static bool isMasterClient { get { return room != null && room.players[0] == player; } }

	public static List<PhotonPlayer> playerList { get { return room != null ? new List<PhotonPlayer>(room.players) : new List<PhotonPlayer> { player }; } }

	public static PhotonPlayer[] otherPlayers { get { return room != null ? room.players.FindAll(p => p != player).ToArray() : new PhotonPlayer[0]; } }

	/// <summary>Host: connects to the server, as the lobby does before a level loads.</summary>
	public static void Connect()
	{
		connected = true;
		connectedAt = Time.realtimeSinceStartup;
	}

	/// <summary>Host: a room that another client created; add its players with AddPlayer.</summary>
	public static Room AddRoom(string name, int maxPlayers, Hashtable customProperties)
	{
		Room r = new Room(name, maxPlayers, customProperties);
		rooms.Add(r);
		return r;
	}

	/// <summary>Host: another client enters the room with its properties.</summary>
	public static PhotonPlayer AddPlayer(Room room, string name, Hashtable customProperties)
	{
		PhotonPlayer p = new PhotonPlayer(name);
		if (customProperties != null) p.SetCustomProperties(customProperties);
		room.Enter(p);
		return p;
	}

	// A player leaves its room; the first one left is then the master.
	static void RemovePlayer(Room room, PhotonPlayer p)
	{
		room.players.Remove(p);
		if (room.players.Count == 0) rooms.Remove(room);
	}

	/// <summary>Host/tests: disconnected, no rooms, a new local player.</summary>
	public static void Reset()
	{
		connected = false;
		rooms.Clear();
		callbacks.Clear();
		sentRPCs.Clear();
		handler = null;
		room = null;
		player = new PhotonPlayer("");
	}

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
	{
		if (!connected || room != null || rooms.Exists(r => r.name == roomName))
		{
			Send("OnPhotonCreateRoomFailed");
			return;
		}
		Join(AddRoom(roomName, maxPlayers, customRoomProperties));
	}

	public static void JoinRoom(string roomName)
	{
		Room r = rooms.Find(x => x.name == roomName);
		if (!connected || room != null || r == null || r.players.Count >= r.maxPlayers)
		{
			Send("OnPhotonJoinRoomFailed");
			return;
		}
		Join(r);
	}

	static void Join(Room r)
	{
		r.Enter(player);
		room = r;
		Send("OnJoinedRoom");
	}

	public static void LeaveRoom()
	{
		if (room == null) return;
		RemovePlayer(room, player);
		room = null;
		Send("OnLeftRoom");
	}

	/// <summary>Instantiates the prefab with a PhotonView that the local player owns.</summary>
	public static GameObject Instantiate(Transform prefab, Vector3 position, Quaternion rotation, int group)
	{
		GameObject go = ((Transform)Object.Instantiate(prefab, position, rotation)).gameObject;
		PhotonView view = go.GetComponent(typeof(PhotonView)) as PhotonView;
		if (view == null) view = (PhotonView)go.AddComponent(typeof(PhotonView));
		view.owner = player;
		return go;
	}

	static void Send(string callback)
	{
		callbacks.Add(callback);
		if (!handler) handler = (PhotonHandler)new GameObject("PhotonMono").AddComponent(typeof(PhotonHandler));
	}

	internal static void Deliver()
	{
		string[] due = callbacks.ToArray();
		callbacks.Clear();
		foreach (string callback in due)
			foreach (UnityEngine.MonoBehaviour mb in Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
				if (mb) mb.InvokeMessage(callback, new object[0]);
	}
}

// The client's own object in the level: hands the server's answers to the scripts each frame.
class PhotonHandler : UnityEngine.MonoBehaviour
{
	void Update()
	{
		PhotonNetwork.Deliver();
	}
}
