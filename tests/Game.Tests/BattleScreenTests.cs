/*
 * Tests the battle screen by driving it the way a player would. Play.Click and Play.TapTile send
 * input through the host, Host.Frame lets the renderer draw, and Play.Screen returns the drawn
 * text that the asserts search. Tests set up their case by changing gold, diamonds or castle
 * owners directly. The "Game2" save is read from PlayerPrefs to check that ending a turn writes a
 * new save and that a finished battle clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle screen, GameRenderer, as the host drives it.
/// </summary>
public class BattleScreenTests {
	[Fact]
	public void BonusesAreBoughtWithDiamondsAndRefunded() {
		Play.Menu();
		// Two diamonds buy two bonuses, so Growth, the third, is refused. Refund then clears the
		// choices and returns both diamonds.
		Unlockables.Instance.diamonds = 2;
		Play.Click("New Battle");
		Play.Click("Greed");
		Play.Click("Power");
		Play.Click("Growth");
		Assert.True(Game.greed);
		Assert.True(Game.power);
		Assert.False(Game.growth);
		Assert.Equal(0, Unlockables.Instance.diamonds);
		Assert.Contains("Greed: on", Play.Screen());
		// End Turn is not drawn until Start Battle closes the bonus choice.
		Assert.DoesNotContain("End Turn", Play.Screen());
		Play.Click("Refund");
		Assert.False(Game.greed);
		Assert.Equal(2, Unlockables.Instance.diamonds);
		Play.Click("Start Battle");
		Assert.True(Game.bonusesSelected);
		Assert.Contains("End Turn", Play.Screen());
	}

	[Fact]
	public void AUnitMovesOutOfItsCastleWithTwoTaps() {
		Play.Battle();
		Castle capital = Play.Human.GetCapitol;
		Unit stabber = capital.Defender;
		// The tap opens the castle panel, and Move Out selects its defender.
		Play.TapTile(capital.position);
		Play.Click("Move Out");
		Assert.Contains("Stabber x1, leadership 0", Play.Screen());
		// The first tap on (5, 3) only marks the tile; the unit stays in the castle until the same
		// tile is tapped again.
		Play.TapTile(new Pos(5, 3));
		Assert.Same(capital, Game.Tile(stabber.position).castle);
		Play.TapTile(new Pos(5, 3));
		Assert.Equal(5, stabber.position.x);
		Assert.Same(stabber, Game.Tile(new Pos(5, 3)).unit);
		Assert.False(stabber.CanAct);
		// Moving out spends the capital's single lead and leaves the castle without a defender.
		Assert.Equal(0, capital.leads);
		Assert.Null(capital.Defender);

		// A unit that has moved cannot be moved again this turn.
		for (int i = 0; i < BattleGuide.guidesSeen.Length; i++) {
			BattleGuide.guidesSeen[i] = i != BattleGuide.ALREADY_MOVED;
		}
		BattleGuide.ClearGuides();
		Play.TapTile(stabber.position);
		Assert.Equal(BattleGuide.ALREADY_MOVED, BattleGuide.currentGuide);
	}

	[Fact]
	public void AMarkedEnemyShowsTheOutcomeAndASecondTapAttacks() {
		Play.Battle();
		Castle capital = Play.Human.GetCapitol;
		Unit knights = Play.Place("Knight", Play.Human, 4, capital.position);
		Unit axer = Play.Place("Axer", Play.Barbarians, 1, new Pos(5, 3));
		Play.TapTile(capital.position);
		Play.Click("Move Out");
		// Tapping an enemy in reach marks it. After a frame the screen shows the expected outcome,
		// and a second tap attacks.
		Play.TapTile(axer.position);
		Host.Frame();
		Assert.Contains("Attack destroys the Axer", Play.Screen());
		Play.TapTile(axer.position);
		Assert.True(axer.stack <= 0);
		Assert.Null(Game.Tile(new Pos(5, 3)).unit);
		// The knights stay at (4, 3) after the attack and do not move onto the axer's tile.
		Assert.Same(knights, Game.Tile(new Pos(4, 3)).unit);
	}

	[Fact]
	public void AfterMarkingATileATapOnAnEnemyMovesThereAndAttacks() {
		Play.Battle();
		Castle capital = Play.Human.GetCapitol;
		Unit knights = Play.Place("Knight", Play.Human, 4, capital.position);
		Unit axer = Play.Place("Axer", Play.Barbarians, 1, new Pos(6, 3));
		Play.TapTile(capital.position);
		Play.Click("Move Out");
		// With (5, 3) marked, a tap on the axer at (6, 3) moves the knights to the mark and
		// attacks from there.
		Play.TapTile(new Pos(5, 3));
		Play.TapTile(axer.position);
		Assert.True(axer.stack <= 0);
		Assert.Same(knights, Game.Tile(new Pos(5, 3)).unit);
	}

	[Fact]
	public void ADragMovesTheMapAndSelectsNothingWhileATapStillSelects() {
		Play.Battle();
		Play.Place("Knight", Play.Human, 1, new Pos(5, 3));
		Vector3 camera = Camera.main.transform.position;
		// The drag starts on the knight: 300 pixels at 2 pixels a world unit.
		Host.Command("drag 480 256 180 256");
		// The camera moves against the finger, so x grows by 150 while y is unchanged.
		Assert.Equal(camera.x + 150, Camera.main.transform.position.x);
		Assert.Equal(camera.y, Camera.main.transform.position.y);
		Host.Frame();
		Assert.DoesNotContain("Knight x1", Play.Screen());
		// After the map has moved, the knight sits under x 180, so a tap there selects it, while
		// the drag that started on it did not.
		Host.Command("tap 180 256");
		Host.Frame();
		Assert.Contains("Knight x1, leadership 0", Play.Screen());
	}

	[Fact]
	public void AnUpgradeIsRefusedForGoldThenDone() {
		Play.Battle();
		Player human = Play.Human;
		human.gold = 100;
		Play.TapTile(human.GetCapitol.position);
		Host.Frame();
		// The castle panel gives the reason an upgrade is refused.
		Assert.Contains("Walls: not enough gold", Play.Screen());
		human.gold = 1000;
		// The button label carries the walls cost, 500, which the gold check confirms.
		Play.Click("Walls 500");
		Assert.Equal(1, human.GetCapitol.Walls);
		Assert.Equal(500, human.gold);

		// The tower is raised only in the capital.
		Castle captured = Play.Barbarians.castles[0];
		// The barbarian castle given to the human is a castle that is not the capital.
		human.AddCastle(captured);
		Play.Click("Close");
		Play.TapTile(captured.position);
		Host.Frame();
		Assert.Contains("Tower: only in the capital", Play.Screen());
	}

	[Fact]
	public void ProductionIsChangedInTheCastlePanel() {
		Play.Battle();
		Castle capital = Play.Human.GetCapitol;
		Play.TapTile(capital.position);
		Host.Frame();
		// Before barracks, both Ranged and Knight are locked; one barracks level unlocks Ranged
		// but not Knight.
		Assert.Contains("Locked: Ranged Knight", Play.Screen());
		Play.Click("Barracks 500");
		Play.Click("Ranged");
		Assert.Equal("Ranged", capital.CurrentProduction.name);
		Assert.Contains("Locked: Knight", Play.Screen());
	}

	[Fact]
	public void TheChestOfACapturedCastleOpensOnce() {
		GameRenderer r = Play.Battle();
		Castle captured = r.map.At(10, 2).castle;
		Play.Human.AddCastle(captured);
		Play.TapTile(captured.position);
		Host.Frame();
		// The chest gives one crystal, raises the first army's xp ratio to 0.2 and sets gotXp, and
		// a second click adds no crystal.
		Play.Click("Open Chest");
		Assert.True(captured.gotXp);
		Assert.Equal(1, Unlockables.Instance.crystals);
		Assert.Equal(0.2f, Unlockables.Instance.xpRatio(0));
		Assert.DoesNotContain("Open Chest", Play.Screen());
		Play.Click("Open Chest");
		Assert.Equal(1, Unlockables.Instance.crystals);
	}

	[Fact]
	public void EndTurnRunsTheComputerPlayersIntoANewSavedDay() {
		Play.Battle();
		// The first save is read before ending the turn, so the test can see EndTurn replace it.
		string firstSave = PlayerPrefs.GetString("Game2");
		Play.EndTurn();
		Assert.Equal(2, Game.currentDay);
		Assert.Same(Play.Human, Game.CurrentPlayer);
		Assert.NotEqual(firstSave, PlayerPrefs.GetString("Game2"));
		Assert.Contains("Day 2", Play.Screen());
	}

	[Fact]
	public void AWinPaysOnceAndTheBattleCannotBeContinued() {
		Play.Menu();
		Host.Command("click Difficulty 2");
		Host.Command("click World Size 2");
		Host.Command("click New Battle");
		Play.Click("Start Battle");
		// The castles are copied to a new list first, because AddCastle takes each one out of the
		// barbarians' own list.
		foreach (Castle c in new List<Castle>(Play.Barbarians.castles)) {
			Play.Human.AddCastle(c);
		}
		Play.EndTurn();
		// A few frames let the win be detected and paid.
		Host.Command("frames 5");
		Assert.Same(Play.Human, Game.winner);
		Assert.Equal(1, Unlockables.Instance.Wins);
		// The tutorial pays as the smallest world, whatever size the menu shows: at difficulty 2
		// one diamond comes first, where size 2 would pay 5 or 10.
		Assert.Equal(1, Unlockables.Instance.diamonds);
		// A finished battle clears the save, and this is why the menu offers no Continue below.
		Assert.Equal(string.Empty, PlayerPrefs.GetString("Game2"));
		string end = Play.Screen();
		Assert.Contains("Victory!", end);
		Assert.Contains("Open Reward 1", end);
		Play.Click("Open Reward 1");
		Assert.DoesNotContain("Open Reward 1", Play.Screen());
		Play.Click("Menu");
		Assert.Null(Play.Renderer);
		// Going back to the menu does not count the win a second time.
		Assert.Equal(1, Unlockables.Instance.Wins);
		Assert.DoesNotContain("Continue", Play.Screen());
	}

	[Fact]
	public void AnotherArmysWinEndsTheBattleInDefeat() {
		Play.Battle();
		Player raiders = Game.playerOrder.Find(p => p.aiControlled && !p.barbarian);
		// The castles are copied to a new list, because each AddCastle removes one from the list
		// being read.
		foreach (Castle c in new List<Castle>(Play.Barbarians.castles)) {
			raiders.AddCastle(c);
		}
		Play.EndTurn();
		Host.Frame();
		Assert.Same(raiders, Game.winner);
		Assert.Contains("Defeat", Play.Screen());
		// A defeat adds no win and still clears the save.
		Assert.Equal(0, Unlockables.Instance.Wins);
		Assert.Equal(string.Empty, PlayerPrefs.GetString("Game2"));
	}
}
