/*
 * Tests the menu scene by clicking and tapping through the host and reading the drawn text back
 * with Play.Screen. It then checks the values held by Unlockables, GameSetup and Game. Find looks
 * up a live scene object, so a test can tell whether Intro or GameSetup is running. Line picks one
 * drawn line out of the screen text so its rectangle can be checked. Tests set crystals, diamonds,
 * levels or runes directly before clicking, so each purchase or refusal depends on the value set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu scene, GameSetup, as the host drives it.
/// </summary>
public class MenuTests {
	/// <summary>
	/// Returns the first active object of type T in the scene, or null when there is none.
	/// </summary>
	static T Find<T>() where T : UnityEngine.Object {
		return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
	}

	[Fact]
	public void TheIntroPlaysOnceAndEndsInTheMenu() {
		Play.Menu();
		// Clearing shownIntro and reloading scene 0 makes the intro play instead of the menu.
		Intro.shownIntro = false;
		Host.LoadScene(0);
		Host.Frame();
		Assert.NotNull(Find<Intro>());
		Assert.Null(Find<GameSetup>());
		// 1000 frames are enough for the intro to end and hand over to GameSetup.
		Host.Command("frames 1000");
		Assert.True(Intro.shownIntro);
		Assert.NotNull(Find<GameSetup>());
		Assert.Null(Find<Intro>());
	}

	[Fact]
	public void ALockedArmyIsUnlockedWithCrystalsFromItsShopItem() {
		Play.Menu();
		Play.Click("Forest Dwellers");
		string menu = Play.Screen();
		Assert.Contains("Forest Dwellers: locked", menu);
		Assert.Contains("Unlock for 100 crystals", menu);
		// The screen text carries each label's rectangle, so the item's position can be checked.
		Assert.Contains("label \"Unlock Forest Dwellers\" (348, 40", menu);
		Assert.DoesNotContain("New Battle", menu);

		// The item's button is at GUI (300, 40); taps count from the bottom of the screen.
		Host.Command("tap 310 430");
		// With no crystals the tap does nothing. With 150, the 100-crystal price leaves 50 and
		// selects the army.
		Assert.Equal(0, Unlockables.Instance.playerLevels[1]);
		Unlockables.Instance.crystals = 150;
		Host.Command("tap 310 430");
		Assert.Equal(1, Unlockables.Instance.playerLevels[1]);
		Assert.Equal(50, Unlockables.Instance.crystals);
		Assert.Equal(1, GameSetup.selectedPlayer);
		Host.Frame();
		string info = Play.Screen();
		// The unlock opens the army's info popup, and OK closes it so New Battle is drawn again.
		Assert.Contains("Living Forest: Soldiers starting a turn", info);
		Assert.Contains("Elf Sorceror", info);
		Play.Click("OK");
		Assert.False(GameSetup.infoPopup);
		Assert.Contains("New Battle", Play.Screen());
	}

	[Fact]
	public void OpenInShopShowsTheArmysOwnItemAndTheShopButtonTheWholeList() {
		Play.Menu();
		Play.Click("Vengful Returned");
		// Vengful Returned shows no Open in Shop button. The button for Mountain Folk opens a shop
		// with only its own item, while Shop lists every item.
		Assert.DoesNotContain("Open in Shop", Play.Screen());
		Play.Click("Mountain Folk");
		Play.Click("Open in Shop");
		string shop = Play.Screen();
		Assert.Contains("Unlock Mountain Folk", shop);
		Assert.DoesNotContain("Unlock Forest Dwellers", shop);
		Play.Click("Back");
		Play.Click("Shop");
		shop = Play.Screen();
		Assert.Contains("Unlock Forest Dwellers", shop);
		Assert.Contains("Unlock Mountain Folk", shop);
	}

	[Fact]
	public void AnArmyLevelsUpWithFullXpOrWithCrystals() {
		Play.Menu();
		Unlockables u = Unlockables.Instance;
		u.crystals = 99;
		// 99 crystals are one short, so the first click changes nothing; 100 buy a level and pay
		// one diamond.
		Play.Click("Level Up for 100 crystals");
		Assert.Equal(1, u.playerLevels[0]);
		Assert.Equal(99, u.crystals);
		u.crystals = 100;
		Play.Click("Level Up for 100 crystals");
		Assert.Equal(2, u.playerLevels[0]);
		Assert.Equal(0, u.crystals);
		Assert.Equal(1, u.diamonds);

		// Going from level 2 to 3 with xp pays two more diamonds.
		u.GainXp(0, 200);
		Play.Click("Level Up");
		Assert.Equal(3, u.playerLevels[0]);
		Assert.Equal(1 + 2, u.diamonds);

		u.playerLevels[0] = Unlockables.MaxLevel;
		Host.Frame();
		// At MaxLevel the Level Up button is not drawn at all.
		Assert.DoesNotContain("Level Up", Play.Screen());
	}

	[Fact]
	public void NewBattleStartsWithTheChosenSettings() {
		Play.Menu();
		Play.Click("Difficulty 2");
		Play.Click("World Size 0");
		Assert.Contains("Difficulty 2, world size 0", Play.Screen());
		Play.Click("New Battle");
		Assert.Equal(2, Game.difficultySetting);
		Assert.Equal(0, Game.worldSize);
		// Starting a battle counts one game.
		Assert.Equal(1, Unlockables.Instance.Games);
		Assert.NotNull(Play.Renderer);
		Assert.Null(Find<GameSetup>());
	}

	[Fact]
	public void ContinueIsOfferedWhileABattleIsSavedAndLoadsIt() {
		Play.Menu();
		Assert.DoesNotContain("Continue", Play.Screen());
		Play.Click("New Battle");
		Play.Click("Start Battle");
		Play.EndTurn();
		Assert.Equal(2, Game.currentDay);

		// Reloading the menu scene while a save exists offers Continue, which loads day 2 for the
		// same army.
		Host.LoadScene(0);
		Host.Frame();
		Play.Click("Continue");
		Assert.NotNull(Play.Renderer);
		Assert.Equal(2, Game.currentDay);
		Assert.Equal("Knights of Light", Play.Human.name);
	}

	[Fact]
	public void RunesAreBoughtAndSwitchedOnTheirPage() {
		Play.Menu();
		// The quotes match a label exactly, so this checks that the Runes button is hidden until a
		// rune is unlocked.
		Assert.DoesNotContain("\"Runes\"", Play.Screen());
		Unlockables.Instance.runesUnlocked[0] = true;
		Play.Click("Runes");
		Assert.Contains("Vison Orb: Map Fog Removed", Play.Screen());
		Play.Click("Buy Vison Orb for 5 diamonds");
		// Without diamonds the purchase is refused. With 5 it succeeds, and Enable and Disable
		// switch HasRune(VISION).
		Assert.False(Unlockables.Instance.runesPurchased[0]);
		Unlockables.Instance.diamonds = 5;
		Play.Click("Buy Vison Orb for 5 diamonds");
		Assert.True(Unlockables.Instance.runesPurchased[0]);
		Play.Click("Enable Vison Orb");
		Assert.True(Unlockables.HasRune(Unlockables.VISION));
		Play.Click("Disable Vison Orb");
		Assert.False(Unlockables.HasRune(Unlockables.VISION));
		Play.Click("Back");
		Assert.Equal(GameSetup.BASE, GameSetup.viewedPage);
	}

	[Fact]
	public void StatsHelpAndResetPages() {
		Play.Menu();
		Unlockables.Instance.NewGame();
		Play.Click("Stats");
		// NewGame counts one game and no wins, so the rate shows 0%.
		Assert.Contains("Games: 1  Wins: 0  Won: 0%", Play.Screen());
		Play.Click("Back");
		Play.Click("Help");
		Assert.Contains("label \"Objective\"", Play.Screen());
		Play.Click("Back");
		Unlockables.Instance.crystals = 50;
		// Reset clears both the crystals and the games count.
		Play.Click("Reset");
		Assert.Equal(0, Unlockables.Instance.crystals);
		Assert.Equal(0, Unlockables.Instance.Games);
	}

	[Fact]
	public void TheHelpPageIsDraggedToItsLastSectionAndNoFurther() {
		Play.Menu();
		Play.Click("Help");
		string last = "label \"Web units";
		Assert.Contains(last, Play.Screen());
		// At the start, the last section's rectangle does not yet end on the screen's bottom edge.
		Assert.DoesNotContain(", 444, 764, 36)", Line(Play.Screen(), last));
		for (int i = 0; i < 5; i++) {
			// Five drags of 400 pixels each scroll further than the page is long.
			Host.Command("drag 400 60 400 460");
		}
		Host.Frame();
		// Its bottom edge is the screen's.
		Assert.EndsWith(", 444, 764, 36)", Line(Play.Screen(), last));
		// One more drag leaves the rectangle unchanged, so the scroll stops at the end.
		Host.Command("drag 400 60 400 460");
		Host.Frame();
		Assert.EndsWith(", 444, 764, 36)", Line(Play.Screen(), last));
	}

	/// <summary>
	/// Returns the first line of the screen text that begins with start, trimmed, or null when no
	/// line does.
	/// </summary>
	static string Line(string screen, string start) {
		foreach (string line in screen.Split('\n')) {
			if (line.StartsWith(start)) {
				return line.Trim();
			}
		}
		return null;
	}

	[Fact]
	public void ConnectingToTheStoreIsRefusedAndItsAnswersReachTheShop() {
		Play.Menu();
		Play.Click("Shop");
		// Console output is captured only around the connect click, so the billing error it logs
		// can be checked before the old writer is restored.
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Play.Click("Connect to Play Store.");
		Console.SetOut(old);
		Assert.False(GameSetup.canBill);
		Assert.Contains("Billing: Error = ", log.ToString());

		// What a store that can bill would answer.
		GoogleIAB.billingSupported();
		// billingSupported turns canBill on. The queried item's title is then drawn in the shop,
		// and buying d2 adds 40 diamonds and returns to the base page.
		Assert.True(GameSetup.canBill);
		GoogleIAB.inventoryQueried(new List<GoogleSkuInfo> { new GoogleSkuInfo { productId = "d2", title = "40 diamonds", price = "$2" } });
		Host.Frame();
		Assert.Contains("40 diamonds", Play.Screen());
		GoogleIAB.purchaseSucceeded("d2");
		Assert.Equal(40, Unlockables.Instance.diamonds);
		Assert.Equal(GameSetup.BASE, GameSetup.viewedPage);
	}
}
