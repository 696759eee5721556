/*
 * Holds the whole game's shared static state and drives the day and turn cycle. CreateWorld or
 * LoadGame builds the map, attaches a GameRenderer and then enters the cycle. StartDay and
 * StartNewTurn call each other: StartDay checks for a winner, autosaves, advances the day and
 * reorders players, while StartNewTurn steps through playerOrder and starts the next day once it
 * runs past the end. Save and LoadGame must write and read fields in exactly the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

public class Game
{
	static public bool battleStarted = true;
	static public bool heroic;
	static public bool greed;
	static public bool growth;
	static public bool reward;
	static public bool power;
	static public bool bonusesSelected = true;
	static public int worldSize = 1;

	const int SAVE_VERSION = 1;
	static int currentVersion;
	static public int difficultySetting;
	static Map map;
	static public List<Player> playerOrder;
	static public Player barbarian;
	/// <summary>
	/// -1 means no player's turn has begun yet in the current day.
	/// </summary>
	static int currentPlayerId; // index of the current player in the playerOrder list
	static public int currentDay;
	static public Player winner;
	static public float gameSaved;
	static int noLead;
	static public bool playerLost;

	/// <summary>
	/// Field order here is the format that LoadGame reads back, so any change must be mirrored
	/// there.
	/// </summary>
	static SaveData Save() {
		var d = SaveData.New;
		d.Put (SAVE_VERSION);
		map.Save (d);
		d.Put (difficultySetting);
		d.Put (currentDay);
		d.Put (playerOrder.Count);
		foreach (var player in playerOrder) {
			player.Save (d);
		}
		d.Put (greed);
		d.Put (growth);
		d.Put (reward);
		d.Put (power);
		d.Put (BattleGuide.guidesSeen.Length);
		foreach (var bl in BattleGuide.guidesSeen) {
			d.Put(bl);
		}
		d.Put (currentPlayerId);
		return d;
	}

	static public void LoadGame(string saveName) {
		playerLost = false;
		var d = SaveData.Load(PlayerPrefs.GetString(saveName));
		currentVersion = 0;
		// The "Game" key holds data with no leading version int, so nothing is read and it is
		// treated as version 0.
		if (saveName == "Game") {
			currentVersion = 0;
		} else {
			currentVersion = d.LoadInt;
		}
		map = Map.Load(d, currentVersion);
		difficultySetting = d.LoadInt;
		currentDay = d.LoadInt;
		var count = d.LoadInt;
		playerOrder = new List<Player>();
		map.players = new List<Player>();
		for(var i = 0;i < count;i ++) {
			var player = Player.Load(d, currentVersion);
			if (player.aiControlled == false) {
				GameSetup.selectedPlayer = player.playerId;
			}
			playerOrder.Add(player);
			map.players.Add(player);
		}
		greed = d.LoadBool;
		growth = d.LoadBool;
		reward = d.LoadBool;
		power = d.LoadBool;
		var l = d.LoadInt;
		for (var i = 0; i < l; i++) {
			// A stored false leaves the existing flag as it is; only true values are applied.
			if (d.LoadBool) {
				BattleGuide.guidesSeen [i] = true;
			}
		}
		currentPlayerId = -1;			
		Debug.Log ("Version: " + currentVersion);
		// Version 0 data carries no turn index, so loading falls back to starting a new day.
		if (currentVersion >= 1) {			
			currentPlayerId = d.LoadInt;
		}
		Unlockables.Instance.NewGame();
		var g = GameObject.Instantiate(new GameObject()) as GameObject;
		g.AddComponent<GameRenderer>();
		g.GetComponent<GameRenderer>().map = map;
		battleStarted = false;
		// StartNewTurn increments the restored index before using it.
		if (currentPlayerId == -1) {
			StartDay();
		} else {
			StartNewTurn();
		}
	}

	static public Tile Tile(Pos pos) {
		if (map == null) {
			return null;
		}
		return map.At (pos);
	}

	// Creates a world and starts the game
	static public void CreateWorld()
	{
		BattleGuide.ClearGuides ();
		playerLost = false;
		UnitMover.Clear ();
		Popup.Clear ();
		heroic = false;
		greed = false;
		growth = false;
		reward = false;
		power = false;
		bonusesSelected = false;
		
		currentDay = 0;
		currentPlayerId = -1;

		// generate the map
		map = Map.CreateWorld(worldSize);		
		var g = GameObject.Instantiate(new GameObject()) as GameObject;
		g.AddComponent<GameRenderer>();
		g.GetComponent<GameRenderer>().map = map;

		// Make a copy of the player list for the turn order.
		playerOrder = new List<Player>();
		foreach(var player in map.players) {
			playerOrder.Add(player);
		}

		StartDay();
	}

	static public int CastlesToWin {
		get {
			// Calculate how many castles you need to win
			var castlesToWin = map.castles.Count * 60 / 100;
			if (castlesToWin < 6) {
				castlesToWin = 6;
			}
			// From day 50 the threshold is 0, so the non-barbarian player with the most castles
			// wins at the next day start.
			if (currentDay >= 50) {
				castlesToWin = 0;
			}
			return castlesToWin;
		}
	}

	static void StartDay() {
		var castlesToWin = CastlesToWin;
		// Check for winners
		winner = null;
		foreach(var player in map.players) {
			if (player.barbarian == false && player.castles.Count >= castlesToWin) {
				// A strict comparison means that on a tie the player found first in map.players is
				// kept.
				if (winner == null || winner.castles.Count < player .castles.Count) {
					winner = player;
					// This makes CurrentPlayer point at the winner.
					currentPlayerId = playerOrder.IndexOf(winner);
				}
			}
		}
		if (winner != null) {
			// The game has ended, we end the day logic so the players cannot act
			return;
		}

		// auto save
		var d = Save();	
		var saveData = d.Get();
		// On the first save after a version 0 load, the old "Game" key is cleared, and later saves
		// go to "Game2".
		if (currentVersion == 0) {
			PlayerPrefs.SetString ("Game", string.Empty);
			currentVersion = 1;
		}
		PlayerPrefs.SetString("Game2", saveData);
		Unlockables.Instance.Save();
		PlayerPrefs.Save();
		gameSaved = 5f;

		// Refresh players. In turn zero, refresh the order
		Player p = null;
		++currentDay;
		foreach(var player in map.players) {
			player.RefreshOnDay();
			if (player.aiControlled == false) {
				p = player;
			}
		}

		// order players
		playerOrder.Sort(new PlayerComparer());

		// Only on the first day, the human player is moved to the front after sorting, so they act
		// first.
		if (p != null && currentDay == 1) {
			playerOrder.Remove(p);
			playerOrder.Insert(0, p);
			// Refresh occupied tiles
			map.Refresh(p, null);
		}

		currentPlayerId = -1;
		StartNewTurn();
	}

	static public Player CurrentPlayer {
		get {
			// This is valid only while currentPlayerId is within 0 and Count - 1, so it cannot be
			// used while the index is -1.
			return playerOrder[currentPlayerId];
		}
	}

	static public void StartNewTurn()
	{		
		// Advance to the next player
		++currentPlayerId;
		if (currentPlayerId >= playerOrder.Count) {
			// If playerOrder is empty, no new day is started, which stops StartDay and
			// StartNewTurn from calling each other without end.
			if (playerOrder.Count >= 1) {
				StartDay();
			}
			return;
		}

		// Refresh the current player and occupied tiles
		CurrentPlayer.RefreshOnTurn();
		if (CurrentPlayer.aiControlled == false) {
			RefreshMap(null);			
			CurrentPlayer.ZoomToCapitol();
		}

		// A player with no leadership is skipped. noLead limits how many skips can happen in a
		// row: with 3 players, after 3 skips noLead reaches 3 and the next player keeps the turn.
		if (CurrentPlayer.TotalLeadership == 0 && noLead < playerOrder.Count) {
			// Player lost
			if (CurrentPlayer.aiControlled == false) {
				playerLost = true;
			}
			++noLead;
			StartNewTurn();
		} else {
			noLead = 0;
		}
	}
	
	static public void RefreshMap(Unit selectedUnit) {
		map.Refresh (Game.CurrentPlayer, selectedUnit);
	}
}
