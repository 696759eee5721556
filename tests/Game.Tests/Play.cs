using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game through the host loop as a player would, from a fresh menu.
/// </summary>
static class Play {
	static Play() {
		PlayerPrefs.file = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".json");
	}

	/// <summary>
	/// The menu scene with no progress and no saved battle.
	/// </summary>
	public static void Menu() {
		Intro.shownIntro = true;
		Unlockables.Instance.Wipe();
		PlayerPrefs.SetString("Game2", string.Empty);
		PlayerPrefs.SetString("Game", string.Empty);
		GameSetup.viewedPage = GameSetup.BASE;
		GameSetup.infoPopup = false;
		GameSetup.selectedPlayer = 0;
		GameSetup.canBill = false;
		Game.difficultySetting = 0;
		Game.worldSize = 1;
		BattleGuide.ResetAll();
		BattleGuide.ClearGuides();
		Host.LoadScene(0);
		Host.Frame();
	}

	/// <summary>
	/// A new battle past the bonus panel, on the human's first turn.
	/// </summary>
	public static GameRenderer Battle() {
		Menu();
		Click("New Battle");
		Click("Start Battle");
		return Renderer;
	}

	public static GameRenderer Renderer {
		get { return UnityEngine.Object.FindObjectOfType(typeof(GameRenderer)) as GameRenderer; }
	}

	public static Player Human {
		get { return Game.playerOrder.Find(p => !p.aiControlled); }
	}

	public static Player Barbarians {
		get { return Game.playerOrder.Find(p => p.barbarian); }
	}

	/// <summary>
	/// What the last frame drew, as the host's screen command prints it.
	/// </summary>
	public static string Screen() {
		TextWriter old = Console.Out;
		StringWriter s = new StringWriter();
		Console.SetOut(s);
		Host.Command("screen");
		Console.SetOut(old);
		return s.ToString();
	}

	/// <summary>
	/// Clicks, then runs one more frame so that the screen shows what the click did.
	/// </summary>
	public static void Click(string caption) {
		Host.Command("click " + caption);
		Host.Frame();
	}

	public static void TapTile(Pos p) {
		Host.Command("tapworld " + (p.x * 16 + 8) + " " + (p.y * 16 + 8));
	}

	/// <summary>
	/// Ends the human's turn and runs frames until the human's turn on the next day, or until the
	/// battle is over.
	/// </summary>
	public static void EndTurn() {
		int day = Game.currentDay;
		Click("End Turn");
		for (int i = 0; i < 20000 && Game.winner == null && !Game.playerLost && (Game.currentDay == day || Game.CurrentPlayer.aiControlled); i++) {
			Host.Frame();
		}
	}

	public static Unit Place(string unit, Player side, int stack, Pos p) {
		Unit u = Unit.CreateUnit(UnitData.Of(unit), side, stack, p);
		if (Game.Tile(p).castle != null) {
			Game.Tile(p).castle.EnterCastle(u);
		} else {
			Game.Tile(p).unit = u;
		}
		return u;
	}

	/// <summary>
	/// Players, gold, castles and units, in a form that two states can be compared by.
	/// </summary>
	public static string State() {
		List<string> s = new List<string>();
		s.Add("day " + Game.currentDay);
		foreach (Player p in Game.playerOrder) {
			s.Add(p.name + " gold " + p.gold + " power " + p.totalPower + " leaders " + p.warlords.Count + " upkeep " + p.TotalUpkeep + " capital " + (p.GetCapitol == null ? "-" : p.GetCapitol.position.x + "," + p.GetCapitol.position.y));
			foreach (Castle c in p.castles) {
				s.Add(" castle " + c.position.x + "," + c.position.y + " " + c.Walls + c.Tower + c.Barracks + c.Courtyard + " " + c.CurrentProduction.name + " " + c.productionProgress + " " + c.DefenderCount + " " + (c.Defender == null ? "-" : c.Defender.data.name));
			}
			foreach (Unit u in p.units) {
				s.Add(" unit " + u.data.name + " x" + u.stack + " at " + u.position.x + "," + u.position.y + " lead " + u.Leadership);
			}
		}
		return string.Join("\n", s);
	}
}
