// Stands in for Photon Unity Networking's PhotonPlayer (a client in a room) and Room (a game room on
// the server), plus its ToStringFull() extension on a Hashtable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class PhotonPlayer
{
	public int ID { get; internal set; } = -1;
	public string name;
	public readonly Hashtable customProperties = new Hashtable();

	internal PhotonPlayer(string name)
	{
		this.name = name;
	}

	/// <summary>Merges the given properties into customProperties.</summary>
	public void SetCustomProperties(Hashtable properties)
	{
		Extensions.Merge(customProperties, properties);
	}

	public override string ToString()
	{
		return "#" + ID + " '" + name + "'";
	}
}

public class Room
{
	public readonly string name;
	public readonly int maxPlayers;
	public readonly Hashtable customProperties = new Hashtable();
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	int lastID;

	internal Room(string name, int maxPlayers, Hashtable customProperties)
	{
		this.name = name;
		this.maxPlayers = maxPlayers;
		if (customProperties != null) SetCustomProperties(customProperties);
	}

	internal void Enter(PhotonPlayer p)
	{
		p.ID = ++lastID;
		players.Add(p);
	}

	/// <summary>Merges the given properties into customProperties.</summary>
	public void SetCustomProperties(Hashtable properties)
	{
		Extensions.Merge(customProperties, properties);
	}

	public override string ToString()
	{
		return "Room '" + name + "' " + players.Count + "/" + maxPlayers + " players " + customProperties.ToStringFull();
	}
}

public static class Extensions
{
	/// <summary>Every key and value, sorted by key: {key=value, ...}.</summary>
	public static string ToStringFull(this Hashtable table)
	{
		List<string> entries = new List<string>();
		foreach (DictionaryEntry e in table)
			entries.Add(Convert.ToString(e.Key, CultureInfo.InvariantCulture) + "=" + Convert.ToString(e.Value, CultureInfo.InvariantCulture));
		entries.Sort(StringComparer.Ordinal);
		return "{" + string.Join(", ", entries) + "}";
	}

	// A copy first: callers pass the very table they merge into.
	internal static void Merge(Hashtable into, Hashtable from)
	{
		foreach (DictionaryEntry e in new Hashtable(from))
			into[e.Key] = e.Value;
	}
}
