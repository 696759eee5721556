/*
 * Runs the battle's tutorial hints, one at a time. showGuide picks a hint's text, marks it seen
 * and starts the panel sliding in. Update animates the panel in from the left, or down and away.
 * DrawGuide draws the panel and OverGuide hit-tests it on each GUI pass. All state is static and
 * shared, so only one hint is live at once. guideMode goes from NO_GUIDE to GUIDE on show and to
 * REMOVE_GUIDE when tapped. It returns to NO_GUIDE when the exit slide ends or when ClearGuides or
 * RemoveGuide runs. guideActive switches the whole system off.
 */
using UnityEngine;

public class BattleGuide {
	
	public static bool tileActive = false;
	private static Texture2D king;
	public static int currentGuide = 0;
	
	public static bool guideActive = true;
	
	public static bool autoMoveActive = true;
	
	public static int rotationMode = 0;
	
	/// <summary>
	/// Hint ids. Each one indexes guidesSeen, so every id must stay below that array's length of
	/// 30.
	/// </summary>
	public static int OBJECTIVE = 0;
	public static int SELECT_UNIT = 1;
	public static int TOWER_UPGRADE = 2;
	public static int WALLS_UPGRADE = 3;
	public static int COURT_UPGRADE = 4;
	public static int BARRACKS_UPGRADE = 5;
	public static int CHANGE_BARRACKS = 6;
	public static int MOVE_TO_BARRACKS = 7;
	public static int SWAP_BARRACKS = 8;
	public static int PROMOTE_LEADER = 9;
	public static int OUT_OF_LEADERSHIP = 10;
	public static int ATTACK_ENEMY = 11;
	public static int GROUP_TOGETHER = 12;
	public static int END_TURN = 13;
	public static int STEAL_CASTLE = 14;
	public static int ATTACK_CASTLE = 15;
	public static int FIND_CASTLES = 16;
	public static int MANY_UNITS = 17;
	public static int CHEST = 18;
	public static int LEVEL_UP = 19;
	public static int WINNING = 20;
	public static int ABOUT_TO_WIN = 21;
	public static int ENEMY_LEADER = 22;
	public static int DOUBLE_TAP = 23;
	public static int DOUBLE_TAP_ATTACK = 24;
	public static int ALREADY_MOVED = 25;
	public static int PRODUCTION_TAB = 26;
	public static int OUT_OF_TIME = 27;
	public static int NEED_LEADERSHIP = 28;
	public static int MOVE_UNITS = 29;
	
	/// <summary>
	/// One flag per hint id. Once a flag is set, canGuide refuses that hint until ResetAll or
	/// AllowEndTurn clears it.
	/// </summary>
	public static bool[] guidesSeen = new bool[30];
	public static void ResetAll() {
		for(int i = 0; i < guidesSeen.Length; i++) {
			guidesSeen[i] = false;
		}
	}
	
	/// <summary>
	/// A hint may start only when guides are on, no hint is showing or sliding out, and this id has
	/// not been seen.
	/// </summary>
	public static bool canGuide(int id) {
		if (!guideActive) {
			return false;
		}
		
		if (guideMode != NO_GUIDE) {
			return false;
		}
		
		return !guidesSeen[id];
	}
	
	public static bool showGuide(int id) {
		if (!guideActive) {
			return false;
		}
		return showGuide(id, null);
	}
	
	private static string text = string.Empty;

	/// <summary>
	/// The panel starts 368 to the left of the screen and slides right to x = 0. On removal, guideY
	/// grows until it passes guideEndY.
	/// </summary>
	private static int guideStartX = -368;
	private static int guideEndY = 128;
	
	private static float guideX = 0;
	private static float guideY = 0;
	
	private static int NO_GUIDE = 0;
	private static int GUIDE = 1;
	private static int REMOVE_GUIDE = 2;
	
	private static int guideMode = NO_GUIDE;
	
	public static bool showGuide(int id, Tile selectedTile) {
		
		if (!guideActive) {
			return false;
		}
		
		if (!canGuide(id)) {
			return false;
		}
		
		// The analytics event is sent only after every gate passes.
		GameSetup.LogEvent("ShowGuide", "GuideId", id.ToString());
		
		currentGuide = id;
		
		if (selectedTile == null) {
			tileActive = false;
		} else {
			// A tile that holds a castle is swapped for the tile at the castle's position, so the
			// highlight lands on the castle.
			if (selectedTile.castle != null) {
				selectedTile = Game.Tile(selectedTile.castle.position);
			}
			
			Map.HighlightTile(selectedTile);
			tileActive = true;
		}
		
		guideX = guideStartX;
		guideY = 0;
		
		guideMode = GUIDE;
		// The hint is marked seen as soon as it is shown, so dismissing or clearing it does not
		// let it come back.
		guidesSeen[id] = true;
		
		// Default text for an id with no matching case below. Each matching if overwrites it.
		text = "THIS IS PLACEHOLDER TEXT FOR ID = [" + id + "]";
		if (id == OBJECTIVE) {
			text = "Welcome great leader! Conquer this land by raising armies and capturing castles.";
		}
		if (id == MOVE_UNITS) {
			text = "Select your units and continue to explore to find castles to capture.";
		}
		if (id == SELECT_UNIT) {
			text = "Tap your capital and order your soldier out into the battle.";
		}
		if (id == FIND_CASTLES) {
			text = "Search the land for new castles to conquer. Follow roads to find them quickly.";
		}
		if (id == TOWER_UPGRADE) {
			text = "You can upgrade your capital's tower! Do this to extend its range of influence.";
		}
		if (id == WALLS_UPGRADE) {
			text = "Upgrade the walls in a city to provide increased protection to your soldiers.";
		}
		if (id == COURT_UPGRADE) {
			text = "Upgrade the courtyard of a city to provide additional gold each turn.";
		}
		if (id == BARRACKS_UPGRADE) {
			text = "Upgrade the barracks of a city to gain access to more soldier types.";
		}
		if (id == CHANGE_BARRACKS) {
			text = "Change the city's production to build stronger soldiers.";
		}
		if (id == MOVE_TO_BARRACKS) {
			text = "Move a soldier into the barracks to increase its production rate.";
		}
		if (id == SWAP_BARRACKS) {
			text = "Swapping stronger units into a barracks will further increase the rate of production.";
		}
		if (id == PROMOTE_LEADER) {
			text = "A unit is outside your area of influence, promote this soldier to extend your influence beyond your tower's range.";
		}
		if (id == OUT_OF_LEADERSHIP) {
			text = "When soldiers are outside your area of influence you will need to promote a leader. Only leaders can extend your infulence.";
		}
		if (id == ATTACK_ENEMY) {
			text = "This enemy is vunerable and in the open. Take your soldiers and defeat it.";
		}
		if (id == GROUP_TOGETHER) {
			text = "When enemies are too strong to attack, group up your soldiers into stacks to gain additional strength.";
		}
		if (id == END_TURN) {
			text = "It is time to end the turn as all your soldiers have been moved. Press the end turn button or double tap the back button on your device.";
		}
		if (id == STEAL_CASTLE) {
			text = "There is an empty enemy castle availiable to capture. Don't miss this opportunity, take it now by double tapping on it.";
		}
		if (id == ATTACK_CASTLE) {
			text = "This castle is vunerable. Strike now before they get additional defences.";
		}
		if (id == FIND_CASTLES) {
			text = "Seek out additional castles and conquer them to win the battle. Following roads is the easiest way to find them.";
		}
		if (id == MANY_UNITS) {
			text = "Each soldier of the same type causes additional soldiers to be producted slower. Consider changing your production using barracks.";
		}
		if (id == CHEST) {
			text = "Captured castles contain these chests that provide experience and crystals for your stockpile. Enough experience gives access to more soldiers.";
		}
		if (id == LEVEL_UP) {
			text = "Your army has maxed out on experience! After this battle be sure to increase its level to gain access to additional soldiers.";
		}
		if (id == WINNING) {
			text = "Our armies are currently the strongest in the land. Keep this up and you will be victorious soon.";
		}
		if (id == ABOUT_TO_WIN) {
			text = "You only need one more castle to win these lands!";
		}
		if (id == ENEMY_LEADER) {
			text = "This enemy's golden ball indicates they are a leader. Make sure to kill any leaders you find as they give combat bonuses to their soldiers.";
		}
		if (id == DOUBLE_TAP) {
			text = "Simply double tap on a target to move there.";
		}
		if (id == DOUBLE_TAP_ATTACK) {
			text = "Double tap an enemy to confirm the attack.";
		}
		if (id == ALREADY_MOVED) {
			text = "This soldier has already moved this turn. Every soldier can perform one move or attack each turn. Soldiers that have moved are shown darkened.";
		}
		if (id == PRODUCTION_TAB) {
			text = "You can choose to produce different soldiers in a castle. Each soldier takes time to train so choose carefully.";
		}
		if (id == OUT_OF_TIME) {
			text = "You are almost out of time! There are only 50 turns before a battle ends. You must have the most castles before turn 50!.";
		}
		if (id == NEED_LEADERSHIP) {
			text = "This soldier is outside your influence area. Bring another soldier with leadership to extend your influence area.";
		}
		return true;
	}
	
	/// <summary>
	/// Re-arms the end-turn hint so it can be shown again.
	/// </summary>
	public static void AllowEndTurn() {
		guidesSeen[END_TURN] = false;
	}
	
	/// <summary>
	/// Hides the hint at once, without the slide-out animation.
	/// </summary>
	public static void ClearGuides() {
		guideMode = NO_GUIDE;
		tileActive = false;
	}
	
	/// <summary>
	/// Closes the hint only if it is still the one being shown and is not already sliding out. A
	/// stale id does nothing.
	/// </summary>
	public static void RemoveGuide(int id) {
		if (guideMode == GUIDE && currentGuide == id) {
			GameSetup.LogEvent("GuideAutoRemove", "GuideId", id.ToString());
		
			Debug.Log ("Guide removed");
			guideMode = NO_GUIDE;
			tileActive = false;
		}
	}
	
	/// <summary>
	/// t is the elapsed time in seconds. Sliding in at 500 per second, the panel goes from -368 to
	/// 0 in about 0.74 s and is then clamped to 0. Sliding out takes about 128 / 500 = 0.26 s
	/// before the mode resets.
	/// </summary>
	public static void Update(float t) {
		if (guideMode == GUIDE) {
			
			if (guideX < 0) {
				guideX += t * 500;
			} else {
				guideX = 0;
			}
			
		} else if (guideMode == REMOVE_GUIDE) {
			
			guideY += t * 500;
			
			if (guideY > guideEndY) {
				guideMode = NO_GUIDE;
				tileActive = false;
			}
		}
	}

	public static bool OverGuide(Vector2 mousePos, Vector2 screen) {
		
		if (!guideActive) {
			return false;
		}
		
		if (guideMode == NO_GUIDE) {
			return false;
		}
		
		// Uses the same vertical position as DrawGuide, with guideY doubled. The rectangle is 368
		// wide instead of 240, so it also covers the king portrait drawn at x 230 to 358.
		Rect guideRect = new Rect(guideX, guideY * 2 + screen.y - 120, 368, 120);
		return guideRect.Contains(mousePos);
	}
	
	public static bool DrawGuide(Vector2 screen)
    {		
		if (!guideActive) {
			return false;
		}
		
		if (guideMode == NO_GUIDE) {
			return false;
		}
		
		// Loaded from Resources on the first draw and kept in the static field.
		if (king == null) {
			king = Resources.Load("king") as Texture2D;
		}
		
		Rect pos = new Rect(guideX, guideY * 2 + screen.y - 120, 240, 120);
		

		// The box is an invisible button. The first tap logs a dismissal and starts the slide-out.
		// Later taps during the slide-out only set the same mode again.
		if (GUI.Button(pos, string.Empty, GUIStyle.none)) {
			
			if (guideMode != REMOVE_GUIDE) {
				GameSetup.LogEvent("GuideDismiss", "GuideId", currentGuide.ToString());
			}
			
			guideMode = REMOVE_GUIDE;
		}
		
		GUI.Box(pos, text);
		// The portrait uses guideY undoubled, so during removal it sinks half as fast as the box.
		GUI.DrawTexture (new Rect(pos.x + pos.width - 10, guideY + screen.y - 128, 128, 128), king);
		
		// For the SELECT_UNIT guide, the dismiss label stays hidden until the player has at least
		// one win. For every other guide it appears once the panel has fully slid in.
		if (currentGuide != SELECT_UNIT || Unlockables.Instance.Wins > 0) {
			if (guideMode == GUIDE && guideX >= 0) {
				GUI.Label(new Rect(guideX, guideY + screen.y - 24, 240, 24), "Tap to dismiss");
			}
		}
		
		return true;
	}
	
}
