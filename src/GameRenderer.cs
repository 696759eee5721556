/*
 * Runs one battle on screen, frame by frame. Update advances the popup, mover and guide timers,
 * ends the battle once there is a winner or the human has lost, and lets an AI player act only
 * while no unit is animating. On the human's turn it turns mouse input into camera drags or tile
 * taps, and TapTile keeps the selection state (selected, marked, destinations) that the unit panel
 * reads. OnGUI runs after Update in each frame and rebuilds the panel rects that the next Update
 * checks to tell map presses from panel presses. mapTapped carries a map tap from Update to OnGUI
 * so that the same tap presses no button in the panel it opens.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle screen: ticks the animations, runs the computer players' turns, takes the human
/// player's taps on the map, and draws the HUD, the castle and unit panels, the bonuses offered
/// before a new battle and the end of the battle.
/// </summary>
public class GameRenderer : MonoBehaviour {
	public static float GS = 32;
	/// <summary>
	/// Size of the GUI space. OnGUI refreshes it every frame, and ToGui scales mouse pixels into
	/// it.
	/// </summary>
	public static Vector2 screenPos = GameSetup.SetScreenMatrix();
	public Map map;

	/// <summary>
	/// XP that one castle chest gives; the castle's gotXp flag lets each castle give it only once.
	/// </summary>
	private static int CHEST_XP = 10;
	/// <summary>
	/// How far a press must move from pressPoint, in GUI units, to become a drag. A press that
	/// moves 5 units and is released there still taps a tile.
	/// </summary>
	private static float DRAG_PIXELS = 8;

	private Unit selected;
	private List<Tile> destinations;
	/// <summary>
	/// First tap on a destination; a second tap on it, or a flanking tap, acts on it.
	/// </summary>
	private Tile marked;
	private Castle castle;
	/// <summary>
	/// Null unless the human won; EndPanel shows Victory or Defeat on that basis.
	/// </summary>
	private List<Unlockables.Reward> rewards;
	private bool ended;
	private bool mapTapped;
	private bool pressOnMap;
	private bool dragging;
	private Vector2 pressPoint;
	/// <summary>
	/// World point under the finger when the press began; a drag keeps it under the finger.
	/// </summary>
	private Vector3 grabbed;
	/// <summary>
	/// Day the guides were last reset for, so AllowEndTurn runs once per day.
	/// </summary>
	private int guidedDay;
	/// <summary>
	/// Rects of the panels drawn in the last OnGUI, including the HUD bar.
	/// </summary>
	private List<Rect> panels = new List<Rect>();
	/// <summary>
	/// Layout cursor for Line and Slot: the current panel, the next row's y, and which of the two
	/// slots comes next.
	/// </summary>
	private Rect area;
	private float row;
	private int col;

	void Update() {
		float t = Time.deltaTime;
		Popup.Update(t);
		UnitMover.Update(t);
		BattleGuide.Update(t);
		if (Map.highlightDelay > 0) {
			Map.highlightDelay -= t;
		}
		if (Game.gameSaved > 0) {
			Game.gameSaved -= t;
		}
		// Checked before any turn logic, so nothing moves once the battle is decided; EndBattle
		// does its work only on its first call.
		if (Game.winner != null || Game.playerLost) {
			EndBattle();
			return;
		}
		Player current = Game.CurrentPlayer;
		if (current.aiControlled) {
			// When RunAI returns true, the next turn starts; it is not called at all while a unit
			// animates, so each move plays out before the next.
			if (!UnitMover.Animating() && current.RunAI(map)) {
				Game.StartNewTurn();
			}
			return;
		}
		// Human input waits until Start Battle in the bonus panel sets this flag.
		if (!Game.bonusesSelected) {
			return;
		}
		ShowTurnGuides(current);
		// Whether a press is the map's is judged where it starts. A press that moves drags the
		// map, keeping the world point under the finger; one released without moving taps a tile.
		if (Input.GetMouseButtonDown(0)) {
			pressPoint = ToGui(Input.mousePosition);
			// pressPoint is in GUI coordinates because the panel rects are; those rects come from
			// the previous frame's OnGUI.
			pressOnMap = !BattleGuide.OverGuide(pressPoint, screenPos) && !OverPanel(pressPoint);
			dragging = false;
			grabbed = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		}
		if (pressOnMap && Input.GetMouseButton(0)) {
			// Once set, dragging stays set for the rest of the press, so moving back near the
			// start still drags.
			dragging = dragging || (ToGui(Input.mousePosition) - pressPoint).magnitude > DRAG_PIXELS;
			if (dragging) {
				// Shifts the camera by the gap between the two world points. If the point now
				// under the finger lies 10 units right of grabbed, the camera moves 10 units left,
				// which puts grabbed back under the finger.
				Camera.main.transform.position += grabbed - Camera.main.ScreenToWorldPoint(Input.mousePosition);
			}
		}
		if (pressOnMap && Input.GetMouseButtonUp(0)) {
			pressOnMap = false;
			if (!dragging) {
				Vector3 w = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				// Tiles are 16 world units square, and Floor keeps negative points correct: x 40
				// gives column 2, x -1 gives column -1.
				TapTile(current, map.At((int)Mathf.Floor(w.x / 16), (int)Mathf.Floor(w.y / 16)));
			}
		}
	}

	Vector2 ToGui(Vector3 s) {
		// Flips y, since screen pixels count up from the bottom and GUI units count down from the
		// top. With screenPos equal to the screen size, (100, 30) on a 480-high screen becomes
		// (100, 450).
		return new Vector2(s.x * screenPos.x / Screen.width, (Screen.height - s.y) * screenPos.y / Screen.height);
	}

	bool OverPanel(Vector2 p) {
		foreach (Rect r in panels) {
			if (r.Contains(p)) {
				return true;
			}
		}
		return false;
	}

	void ShowTurnGuides(Player human) {
		// Runs once at the start of each new day the human plays.
		if (guidedDay != Game.currentDay) {
			guidedDay = Game.currentDay;
			BattleGuide.AllowEndTurn();
		}
		if (Game.currentDay == 1) {
			BattleGuide.showGuide(BattleGuide.OBJECTIVE);
			BattleGuide.showGuide(BattleGuide.SELECT_UNIT);
		} else {
			BattleGuide.showGuide(BattleGuide.MOVE_UNITS);
		}
		if (Game.currentDay >= 45) {
			BattleGuide.showGuide(BattleGuide.OUT_OF_TIME);
		}
		if (Unlockables.Instance.xpRatio(human.playerId) >= 1f) {
			BattleGuide.showGuide(BattleGuide.LEVEL_UP);
		}
		// The human counts as strongest only if every other player has strictly less totalPower; a
		// tie does not count.
		bool strongest = true;
		foreach (Player p in map.players) {
			if (p != human && p.totalPower >= human.totalPower) {
				strongest = false;
			}
		}
		if (strongest) {
			BattleGuide.showGuide(BattleGuide.WINNING);
		}
		if (human.castles.Count == Game.CastlesToWin - 1) {
			BattleGuide.showGuide(BattleGuide.ABOUT_TO_WIN);
		}
		// With no unit able to act, or no units at all, the end-turn guide appears.
		bool canAct = false;
		foreach (Unit u in human.units) {
			if (u.CanAct) {
				canAct = true;
			}
		}
		if (!canAct) {
			BattleGuide.showGuide(BattleGuide.END_TURN);
		}
	}

	/// <summary>
	/// The first tap on a destination marks it and a second tap on it acts; after marking, a tap on
	/// another destination that can flank the marked tile acts on both. Any other tap drops the
	/// selection.
	/// </summary>
	void TapTile(Player human, Tile tile) {
		// Set for every tap, including one that only drops the selection.
		mapTapped = true;
		// With nothing selected, a tap selects one of the human's own units or opens one of their
		// own castles; any other tap closes the open castle.
		if (selected == null) {
			castle = null;
			if (tile.unit != null && tile.unit.side == human) {
				Select(tile.unit);
			} else if (tile.castle != null && tile.castle.side == human) {
				castle = tile.castle;
			}
			return;
		}
		// Any tile of the castle on the marked tile also acts, so a castle's whole area answers to
		// the second tap.
		bool act = marked != null && (tile == marked || (tile.castle != null && tile.castle == marked.castle));
		if (act) {
			selected.DoAction(marked, destinations);
		} else if (marked != null && tile.unit != selected && destinations.Contains(tile) && selected.CanFlankTo(marked, tile)) {
			act = true;
			selected.DoFlankingAction(marked, tile, destinations);
		} else if (destinations.Contains(tile)) {
			// Returns here so the selection stays; a new destination replaces the earlier mark.
			marked = tile;
			BattleGuide.showGuide(tile.Empty || (tile.castle != null && tile.castle.side == human) ? BattleGuide.DOUBLE_TAP : BattleGuide.DOUBLE_TAP_ATTACK);
			return;
		}
		if (act) {
			BattleGuide.RemoveGuide(BattleGuide.DOUBLE_TAP);
			BattleGuide.RemoveGuide(BattleGuide.DOUBLE_TAP_ATTACK);
			BattleGuide.RemoveGuide(BattleGuide.MOVE_UNITS);
		}
		// Reached after an action or a tap outside the destinations.
		Deselect();
	}

	void Select(Unit unit) {
		BattleGuide.RemoveGuide(BattleGuide.SELECT_UNIT);
		selected = unit;
		marked = null;
		castle = null;
		// Destinations are computed once on selection and reused for every tap until Deselect.
		destinations = map.GetDestinations(unit);
		Game.RefreshMap(unit);
		if (!unit.CanAct) {
			BattleGuide.showGuide(BattleGuide.ALREADY_MOVED);
		} else if (!unit.side.CanDoAction(unit.position)) {
			// Promotion takes priority; otherwise, having no warlords shows OUT_OF_LEADERSHIP, and
			// any other case shows NEED_LEADERSHIP.
			BattleGuide.showGuide(unit.side.CanPromote(unit) ? BattleGuide.PROMOTE_LEADER : unit.side.warlords.Count == 0 ? BattleGuide.OUT_OF_LEADERSHIP : BattleGuide.NEED_LEADERSHIP);
		}
	}

	void Deselect() {
		selected = null;
		marked = null;
		destinations = null;
		Game.RefreshMap(null);
	}

	void EndBattle() {
		if (ended) {
			return;
		}
		ended = true;
		selected = null;
		castle = null;
		// An AI win or a human loss leaves rewards null.
		if (Game.winner != null && !Game.winner.aiControlled) {
			Unlockables.Instance.NewWin();
			// The battle's own size from its map (32, 48, 64 tiles); the smaller tutorial counts as 0.
			rewards = Unlockables.Instance.GetWinRewards(Game.difficultySetting, map.mapWidth > 32 ? map.mapWidth / 16 - 2 : 0);
		}
		// A finished battle cannot be continued.
		PlayerPrefs.SetString("Game2", string.Empty);
		PlayerPrefs.Save();
	}

	void OpenChest(Player human, Castle c) {
		// Set first, so the Open Chest button, drawn only while gotXp is false, goes away.
		c.gotXp = true;
		BattleGuide.RemoveGuide(BattleGuide.CHEST);
		Unlockables.Instance.GainXp(human.playerId, CHEST_XP);
		int group = Unlockables.Instance.GainCaptureCrystal(c.position.x + c.position.y);
		Unlockables.Instance.Save();
		Popup.Add(c.position.x * 16 + 8, c.position.y * 16 + 16, Unlockables.XP);
		// The two popups sit 16 world units apart over the castle; the crystal size follows the
		// group returned above: 0, then 1, then anything else.
		Popup.Add(c.position.x * 16 + 24, c.position.y * 16 + 16, group == 0 ? Unlockables.CRYSTAL : group == 1 ? Unlockables.BIG_CRYSTAL : Unlockables.GIANT_CRYSTAL);
	}

	void OnGUI() {
		// Panels are cleared and then refilled by each Begin this frame.
		screenPos = GameSetup.SetScreenMatrix();
		panels.Clear();
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		if (BattleGuide.tileActive && Map.highlightedTile != null) {
			Tile t = Map.highlightedTile;
			// A castle covers 32 world units (two tiles) and a tile covers 16. Corner a is the
			// world top-left and b the bottom-right, both converted to GUI units.
			float size = t.castle != null ? 32 : 16;
			Vector2 a = ToGui(Camera.main.WorldToScreenPoint(new Vector3(t.position.x * 16, t.position.y * 16 + size, 0)));
			Vector2 b = ToGui(Camera.main.WorldToScreenPoint(new Vector3(t.position.x * 16 + size, t.position.y * 16, 0)));
			Gfx.DrawSelector(new Rect(a.x, a.y, b.x - a.x, b.y - a.y), 0);
		}
		Popup.Render();

		Player current = Game.CurrentPlayer;
		Player human = null;
		// The last non-AI player in the list is the human; one must exist, because human.gold is
		// read below.
		foreach (Player p in map.players) {
			if (!p.aiControlled) {
				human = p;
			}
		}
		// The HUD bar is recorded as a panel, so presses on it do not reach the map.
		Begin(new Rect(0, 0, screenPos.x, 40));
		GUI.Label(new Rect(10, 10, 80, 24), "Day " + Game.currentDay);
		GUI.color = current.PlayerColor;
		GUI.Label(new Rect(90, 10, 200, 24), current.name);
		GUI.color = Color.white;
		GUI.Label(new Rect(290, 10, 120, 24), "Gold " + human.gold);
		if (Game.gameSaved > 0) {
			GUI.Label(new Rect(410, 10, 120, 24), "Game Saved");
		}
		// Shown only on the human's turn, after the bonuses are chosen and before the end; it
		// closes the castle and clears the selection before passing the turn.
		if (!current.aiControlled && Game.bonusesSelected && !ended && GUI.Button(new Rect(screenPos.x - 110, 5, 100, 30), "End Turn")) {
			BattleGuide.RemoveGuide(BattleGuide.END_TURN);
			castle = null;
			Deselect();
			Game.StartNewTurn();
		}

		// The tap that the map took this frame presses nothing in the panel it opens.
		GUI.enabled = !mapTapped;
		// Reset here, so only the frame of the tap is affected.
		mapTapped = false;
		// Only one panel shows, in this order: end, bonuses, the human's castle on their own turn,
		// the selected unit.
		if (ended) {
			EndPanel(human);
		} else if (!Game.bonusesSelected) {
			BonusPanel();
		} else if (castle != null && castle.side == human && current == human) {
			CastlePanel(human, castle);
		} else if (selected != null) {
			UnitPanel();
		}
		GUI.enabled = true;
		BattleGuide.DrawGuide(screenPos);
	}

	void Begin(Rect r) {
		panels.Add(r);
		GUI.Box(r, string.Empty);
		area = r;
		row = r.y + 5;
		col = 0;
	}

	void Line(string text) {
		// Finishes a half-filled row of slots before placing the text line.
		if (col > 0) {
			col = 0;
			row += 24;
		}
		GUI.Label(new Rect(area.x + 5, row, area.width - 10, 22), text);
		row += 24;
	}

	/// <summary>
	/// The next of two slots in the current row of the panel.
	/// </summary>
	Rect Slot() {
		// Example: a panel 300 wide gives w = 145, so the slots start at area.x + 5 and area.x +
		// 150 and are each 143 wide.
		float w = (area.width - 10) / 2;
		Rect r = new Rect(area.x + 5 + col * w, row, w - 2, 22);
		if (++col == 2) {
			col = 0;
			row += 24;
		}
		return r;
	}

	bool Button(string text) {
		return GUI.Button(Slot(), text);
	}

	void BonusPanel() {
		Begin(new Rect(screenPos.x / 2 - 200, 80, 400, 200));
		Line("Bonuses for this battle, one diamond each (" + Unlockables.Instance.diamonds + " diamonds)");
		// Passed by ref, so a successful purchase sets Game's own flag.
		Bonus("Heroic", ref Game.heroic);
		Bonus("Greed", ref Game.greed);
		Bonus("Growth", ref Game.growth);
		Bonus("Reward", ref Game.reward);
		Bonus("Power", ref Game.power);
		if (Button("Refund")) {
			Unlockables.Instance.RevertBonuses();
		}
		if (Button("Start Battle")) {
			// Unlocks human input in Update from the next frame on.
			Game.bonusesSelected = true;
		}
	}

	void Bonus(string name, ref bool bonus) {
		if (bonus) {
			GUI.Label(Slot(), name + ": on");
		} else if (Button(name) && Unlockables.Instance.BuyWithDiamonds(1)) {
			bonus = true;
		}
	}

	void CastlePanel(Player human, Castle c) {
		Begin(new Rect(screenPos.x - 300, 40, 300, screenPos.y - 40));
		Line("Castle level " + c.Level + ", income " + c.Income + (c == human.GetCapitol ? ", capital" : string.Empty));
		Line(c.CurrentProduction.name + ": " + c.ProductionString() + ", cost " + c.BuildCost);
		// Upgrade only reports a press; the level is raised here.
		if (Upgrade(c, "Walls", c.UpgradeWalls, BattleGuide.WALLS_UPGRADE)) {
			c.Walls++;
		}
		if (Upgrade(c, "Tower", c.UpgradeTower, BattleGuide.TOWER_UPGRADE)) {
			c.Tower++;
		}
		if (Upgrade(c, "Barracks", c.UpgradeBarracks, BattleGuide.BARRACKS_UPGRADE)) {
			c.Barracks++;
		}
		if (Upgrade(c, "Court", c.UpgradeCourt, BattleGuide.COURT_UPGRADE)) {
			c.Courtyard++;
		}
		Line("Production:");
		List<UnitData> options = c.ProductionSelection;
		// The production-tab guide appears only when there is more than one option.
		if (options.Count > 1) {
			BattleGuide.showGuide(BattleGuide.PRODUCTION_TAB);
		}
		if (c.Barracks > 0) {
			BattleGuide.showGuide(BattleGuide.CHANGE_BARRACKS);
		}
		foreach (UnitData d in options) {
			// Pressing the unit already in production changes nothing.
			if (Button(d.name) && d != c.CurrentProduction) {
				c.SetProduction(d);
				BattleGuide.RemoveGuide(BattleGuide.PRODUCTION_TAB);
				BattleGuide.RemoveGuide(BattleGuide.CHANGE_BARRACKS);
			}
		}
		string locked = string.Empty;
		foreach (UnitData d in c.LockedSelection) {
			locked += " " + d.name;
		}
		Line("Locked:" + locked);
		Unit front = c.Defender;
		if (c.CanSwapBarracks) {
			if (c.BarracksUnit == null) {
				BattleGuide.showGuide(BattleGuide.MOVE_TO_BARRACKS);
			} else if (front != null && front != c.BarracksUnit && front.data.power > c.BarracksUnit.data.power) {
				BattleGuide.showGuide(BattleGuide.SWAP_BARRACKS);
			}
			if (Button("Swap Barracks")) {
				c.SwapBarracks();
				BattleGuide.RemoveGuide(BattleGuide.MOVE_TO_BARRACKS);
				BattleGuide.RemoveGuide(BattleGuide.SWAP_BARRACKS);
			}
		}
		if (c.CanSwapTower && Button("Swap Tower")) {
			c.SwapTower();
		}
		if (c.CanCycle && Button("Cycle Units")) {
			c.CycleUnits();
		}
		if (front != null && human.CanPromote(front) && Button("Promote")) {
			human.PromoteUnit(front);
			BattleGuide.RemoveGuide(BattleGuide.PROMOTE_LEADER);
		}
		if (c != human.GetCapitol && Button("Make Capital")) {
			human.PromoteCity(c);
		}
		if (!c.gotXp) {
			BattleGuide.showGuide(BattleGuide.CHEST);
			if (Button("Open Chest")) {
				OpenChest(human, c);
			}
		}
		if (front != null && Button("Move Out")) {
			// Select also sets castle to null, which closes this panel and opens the unit panel.
			Select(front);
		}
		if (Button("Close")) {
			castle = null;
		}
	}

	/// <summary>
	/// Shows the upgrade as a button while it can be bought, else the reason it cannot.
	/// </summary>
	bool Upgrade(Castle c, string name, int code, int guide) {
		// If CanUpgrade is false while the code says CAN_UPGRADE, the label reads "can't upgrade".
		if (!c.CanUpgrade || code != Castle.CAN_UPGRADE) {
			string reason = "can't upgrade";
			if (code == Castle.NOT_ENOUGH_GOLD) {
				reason = "not enough gold";
			} else if (code == Castle.AT_MAXIMUM_LEVEL) {
				reason = "at maximum level";
			} else if (code == Castle.NEED_WALLS) {
				reason = "needs walls";
			} else if (code == Castle.NOT_CAPITOL) {
				reason = "only in the capital";
			}
			GUI.Label(Slot(), name + ": " + reason);
			return false;
		}
		BattleGuide.showGuide(guide);
		if (Button(name + " " + c.UpgradeCost)) {
			BattleGuide.RemoveGuide(guide);
			return true;
		}
		return false;
	}

	void UnitPanel() {
		Begin(new Rect(screenPos.x - 300, 40, 300, 150));
		Line(selected.data.name + " x" + selected.stack + ", leadership " + selected.Leadership);
		Line("Power " + selected.PowerToString());
		Unit foe = null;
		// The foe is an enemy unit on the marked tile, or else the defender of an enemy castle
		// there, which may be null.
		if (marked != null && marked.unit != null && marked.unit.side != selected.side) {
			foe = marked.unit;
		} else if (marked != null && marked.castle != null && marked.castle.side != selected.side) {
			foe = marked.castle.Defender;
		}
		if (foe != null) {
			int dead = foe.DamageEffect(selected.EffectiveAttackPower);
			// A negative DamageEffect is shown as the attack destroying the whole foe.
			Line(dead < 0 ? "Attack destroys the " + foe.data.name : "Attack kills " + dead + " of " + foe.stack + " " + foe.data.name);
		}
		if (Button("Cancel")) {
			Deselect();
		}
	}

	void EndPanel(Player human) {
		Begin(new Rect(screenPos.x / 2 - 250, 60, 500, 360));
		Line(rewards != null ? "Victory!" : "Defeat");
		if (rewards != null) {
			for (int i = 0; i < rewards.Count; i++) {
				// Reward chests sit 120 apart, starting 10 in; the fourth ends at 470, inside the
				// 500-wide panel.
				Rect r = new Rect(area.x + 10 + i * 120, area.y + 60, 100, 100);
				if (!rewards[i].opened) {
					Gfx.DrawChest(r, false);
					if (GUI.Button(r, "Open Reward " + (i + 1))) {
						// From the next frame on, the reward is drawn inside a group, so
						// RenderReward draws relative to the chest's rect.
						rewards[i].opened = true;
					}
				} else {
					GUI.BeginGroup(r);
					Unlockables.Instance.RenderReward(rewards[i], 100);
					GUI.EndGroup();
				}
			}
		}
		if (GUI.Button(new Rect(area.x + area.width / 2 - 60, area.y + area.height - 50, 120, 40), "Menu")) {
			// Level 0 is the menu scene.
			Application.LoadLevel(0);
		}
	}
}
