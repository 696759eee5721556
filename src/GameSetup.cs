/*
 * Runs the menu scene. Update advances the shop and turns vertical drags into help-page scrolling,
 * and OnGUI draws a Back button on any page but the base one, then the single page chosen by
 * viewedPage, with the info popup taking the base page's place while it is set. The page choice,
 * the chosen army and the billing flag are static, so they survive scene loads. New Battle and
 * Continue hand over to Game and then destroy this component.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu scene: shows the intro once, lets the player choose, unlock and level up an army, pick
/// the difficulty and world size, start or continue a battle, and open the runes, stats, shop and
/// help pages.
/// </summary>
public class GameSetup : MonoBehaviour {
	/// <summary>
	/// Page ids; RUNES to HELP equal one plus the index of their button in BasePage, so the order
	/// matters.
	/// </summary>
	public static int BASE = 0;
	public static int RUNES = 1;
	public static int STATS = 2;
	public static int SHOP = 3;
	public static int HELP = 4;

	/// <summary>
	/// Index into Player.playerNames and Unlockables' playerLevels.
	/// </summary>
	public static int selectedPlayer = 0;
	public static int viewedPage = BASE;
	public static bool infoPopup = false;
	/// <summary>
	/// Set only by the store's answer handlers.
	/// </summary>
	public static bool canBill = false;
	public static List<string> pendingPurchses = new List<string>();

	/// <summary>
	/// Pixels scrolled on the help page, kept between 0 and helpScrollEnd; OnGUI recomputes the
	/// limit every frame.
	/// </summary>
	private float helpScroll;
	private float helpScrollEnd;
	private float dragY;

	/// <summary>
	/// The GUI is drawn at the screen's own size; returns that size.
	/// </summary>
	public static Vector2 SetScreenMatrix() {
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>
	/// There is no analytics service, so events only go to the log.
	/// </summary>
	public static void LogEvent(string eventName, string key, string value) {
		Debug.Log(eventName + ": " + key + " = " + value);
	}

	/// <summary>
	/// Asks the store whether billing works; its answers reach the shop and HandlePurchase.
	/// </summary>
	public static void InitGooglePlayStore() {
		// Handlers are assigned before init, since an answer may arrive during the init call
		// itself.
		GoogleIAB.billingSupported = () => {
			canBill = true;
			GoogleIAB.queryInventory(Shop.Instance.GetBaseSkuList());
		};
		GoogleIAB.billingNotSupported = (error) => {
			canBill = false;
			LogEvent("Billing", "Error", error);
		};
		GoogleIAB.inventoryQueried = (skus) => Shop.Instance.SetSkus(skus);
		GoogleIAB.purchaseSucceeded = (id) => Unlockables.Instance.HandlePurchase(id);
		GoogleIAB.init();
	}

	void Start() {
		if (!Intro.shownIntro) {
			// Start runs once per scene load; until the intro has been shown, the intro scene
			// (level 1) replaces this one.
			Application.LoadLevel(1);
		}
	}

	void Update() {
		Shop.Instance.Update(Time.deltaTime);
		// A vertical drag scrolls the help page, from its first section at the top to its last
		// fully on screen.
		if (viewedPage == HELP && Input.GetMouseButton(0)) {
			// On the press frame only the start position is recorded, so the page does not jump by
			// the distance since the last press. Screen y grows upward: a drag 40 pixels up adds
			// 40.
			if (!Input.GetMouseButtonDown(0)) {
				helpScroll += Input.mousePosition.y - dragY;
			}
			dragY = Input.mousePosition.y;
			// The upper bound is applied first, so when the content is shorter than the view and
			// helpScrollEnd is negative, the scroll still ends at 0.
			if (helpScroll > helpScrollEnd) {
				helpScroll = helpScrollEnd;
			}
			if (helpScroll < 0) {
				helpScroll = 0;
			}
		}
	}

	void OnGUI() {
		Vector2 screen = SetScreenMatrix();
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		if (viewedPage != BASE && GUI.Button(new Rect(screen.x - 110, 10, 100, 30), "Back")) {
			viewedPage = BASE;
		}
		if (viewedPage == RUNES) {
			RunesPage();
		} else if (viewedPage == STATS) {
			StatsPage();
		} else if (viewedPage == SHOP) {
			// Both the shop and help pages start 50 pixels down, below the Back button.
			GUI.BeginGroup(new Rect(0, 50, screen.x, screen.y - 50));
			Shop.Instance.OnGUI(screen, screen.y - 50);
			GUI.EndGroup();
		} else if (viewedPage == HELP) {
			GUI.BeginGroup(new Rect(0, 50, screen.x, screen.y - 50));
			// The limit is RenderInfo's return minus the visible height: a return of 1000 on a
			// 480-high screen gives 1000 - 430 = 570.
			helpScrollEnd = Info.RenderInfo(-helpScroll, screen.x) - (screen.y - 50);
			GUI.EndGroup();
		} else if (infoPopup) {
			InfoPopup(screen);
		} else {
			BasePage(screen);
		}
	}

	void BasePage(Vector2 screen) {
		Unlockables u = Unlockables.Instance;
		for (int i = 0; i < Player.playerNames.Length; i++) {
			float y = 10 + i * 40;
			Gfx.DrawShield(new Rect(10, y, 36, 36), Player.playerNames[i]);
			if (GUI.Button(new Rect(50, y, 180, 36), Player.playerNames[i])) {
				selectedPlayer = i;
			}
			// Level 0 marks a locked army.
			GUI.Label(new Rect(235, y, 60, 36), u.playerLevels[i] == 0 ? "Locked" : "Lv " + u.playerLevels[i]);
		}
		Gfx.RenderCrystal(10, 300, 24, 0);
		Gfx.RenderDiamond(120, 300, 24);
		GUI.Label(new Rect(36, 300, 260, 24), u.crystals + " crystals      " + u.diamonds + " diamonds");

		int p = selectedPlayer;
		int level = u.playerLevels[p];
		float x = 300;
		GUI.Label(new Rect(x, 10, 380, 24), Player.playerNames[p] + (level == 0 ? ": locked" : ": level " + level));
		if (level == 0) {
			// The army is unlocked through its shop items; the crystal item opens HandlePurchase.
			string[] products = new string[] { "f" + p, "r" + p, "rfive" + p };
			for (int i = 0; i < products.Length; i++) {
				Shop.Instance.ShowProduct(new Rect(x, 40 + i * 52, 224, 48), products[i]);
			}
			if (u.CanUnlockPlayerWithCrystal(p)) {
				GUI.Label(new Rect(x + 230, 40, 250, 48), "Unlock for " + u.RequiredCrystalsToUnlockPlayer(p) + " crystals");
			}
			// Only the crystal unlock items are on offer with no condition.
			if (u.CanUnlockPlayerWithCrystal(p) && GUI.Button(new Rect(x, 200, 224, 30), "Open in Shop")) {
				Shop.Instance.OpenAt("f" + p, 1);
				viewedPage = SHOP;
			}
		} else {
			// No level-up is offered at MaxLevel.
			if (level < Unlockables.MaxLevel) {
				Gfx.XpBar(new Rect(x, 40, 300, 24), u.xpRatio(p));
				// A full XP bar levels up for free; otherwise crystals are spent, and the level
				// rises only if BuyWithCrystal succeeds.
				if (u.xpRatio(p) >= 1f) {
					if (GUI.Button(new Rect(x, 70, 300, 30), "Level Up")) {
						u.LevelUpPlayer(p);
					}
				} else if (GUI.Button(new Rect(x, 70, 300, 30), "Level Up for " + u.RequiredCrystals(p) + " crystals")) {
					if (u.BuyWithCrystal(u.RequiredCrystals(p))) {
						u.LevelUpPlayer(p);
					}
				}
			}
			for (int d = 0; d < 5; d++) {
				Rect r = new Rect(x + d * 96, 110, 92, 40);
				Gfx.DrawDifficulty(r, d);
				if (GUI.Button(r, "Difficulty " + d)) {
					Game.difficultySetting = d;
				}
			}
			for (int s = 0; s < 3; s++) {
				Rect r = new Rect(x + s * 96, 155, 92, 40);
				Gfx.DrawMapSize(r, s);
				if (GUI.Button(r, "World Size " + s)) {
					Game.worldSize = s;
				}
			}
			GUI.Label(new Rect(x, 200, 380, 24), "Difficulty " + Game.difficultySetting + ", world size " + Game.worldSize);
			if (GUI.Button(new Rect(x, 230, 180, 40), "New Battle")) {
				Unlockables.Instance.NewGame();
				Game.CreateWorld();
				// This menu component is removed once the battle is set up.
				Destroy(this);
			}
			// "Game2" is preferred over "Game"; EndBattle empties "Game2" when a battle ends.
			string save = PlayerPrefs.GetString("Game2") != string.Empty ? "Game2" : PlayerPrefs.GetString("Game") != string.Empty ? "Game" : null;
			if (save != null && GUI.Button(new Rect(x + 190, 230, 180, 40), "Continue")) {
				Game.LoadGame(save);
				Destroy(this);
			}
		}

		string[] pages = new string[] { "Runes", "Stats", "Shop", "Help", "Reset" };
		for (int i = 0; i < pages.Length; i++) {
			// When runes are hidden, the Runes button is skipped but the others keep their
			// positions, since x comes from i.
			if (i == 0 && !Unlockables.ShowRunes) {
				continue;
			}
			if (GUI.Button(new Rect(10 + i * 110, screen.y - 50, 100, 40), pages[i])) {
				// Reset wipes the saved progress instead of opening a page.
				if (i == 4) {
					Unlockables.Instance.Wipe();
				} else {
					viewedPage = i + 1;
					if (viewedPage == SHOP) {
						// The shop opens on its whole list, from the first item.
						Shop.Instance.OpenAt(null, 0);
					}
				}
			}
		}
	}

	void InfoPopup(Vector2 screen) {
		int p = selectedPlayer;
		// Box inset 40 pixels from every screen edge.
		Rect r = new Rect(40, 40, screen.x - 80, screen.y - 80);
		GUI.Box(r, Player.playerNames[p]);
		Gfx.DrawUnit(new Rect(r.x + 10, r.y + 30, 64, 64), Player.RaceUnit(p));
		GUI.Label(new Rect(r.x + 10, r.y + 100, 64, 40), Player.RaceUnit(p));
		GUI.Label(new Rect(r.x + 84, r.y + 30, r.width - 94, 110), Player.descriptions[p]);
		GUI.Label(new Rect(r.x + 84, r.y + 150, r.width - 94, 60), Player.SpecialPowerName(p) + ": " + Player.SpecialPowerDesc(p));
		if (GUI.Button(new Rect(r.x + r.width / 2 - 50, r.y + r.height - 50, 100, 40), "OK")) {
			infoPopup = false;
		}
	}

	void RunesPage() {
		Unlockables u = Unlockables.Instance;
		GUI.Label(new Rect(10, 10, 400, 24), u.diamonds + " diamonds, " + u.activeRunes.Count + " of 5 runes active");
		for (int i = 0; i < Unlockables.runeNames.Length; i++) {
			float y = 45 + i * 29;
			Gfx.DrawRune(new Rect(10, y, 27, 27), i);
			GUI.Label(new Rect(40, y, 400, 27), Unlockables.runeNames[i] + ": " + Unlockables.runeDescription[i]);
			Rect b = new Rect(450, y, 300, 27);
			// Each rune is in one of three states: locked, unlocked but not bought (a buy button
			// at NewRuneCost), or bought (a toggle through SelectRune).
			if (!u.runesUnlocked[i]) {
				GUI.Label(b, "Locked");
			} else if (!u.runesPurchased[i]) {
				if (GUI.Button(b, "Buy " + Unlockables.runeNames[i] + " for " + u.NewRuneCost + " diamonds")) {
					u.UnlockRune(i);
				}
			} else if (GUI.Button(b, (u.activeRunes.Contains(i) ? "Disable " : "Enable ") + Unlockables.runeNames[i])) {
				u.SelectRune(i);
			}
		}
	}

	void StatsPage() {
		Unlockables u = Unlockables.Instance;
		GUI.Label(new Rect(10, 10, 500, 24), "Games: " + u.Games + "  Wins: " + u.Wins + "  Won: " + u.WinPercentage);
		Gfx.DrawRating(new Rect(10, 40, 48, 48), u.ChallengeDifficulty);
		GUI.Label(new Rect(64, 40, 400, 60), u.RatingString);
		GUI.Label(new Rect(10, 110, 400, 24), "Unlocked: " + u.UnlockPercentage);
		Gfx.RenderCrystal(10, 140, 24, 0);
		Gfx.RenderDiamond(120, 140, 24);
		GUI.Label(new Rect(36, 140, 400, 24), u.crystals + " crystals      " + u.diamonds + " diamonds");
		// Each history is shown as its values separated by commas.
		GUI.Label(new Rect(10, 180, 780, 60), "Score history: " + string.Join(", ", u.scoreGraph));
		GUI.Label(new Rect(10, 250, 780, 60), "Challenge history: " + string.Join(", ", u.powerGraph));
	}
}
