/*
 * Tests the battle model directly through the static Game state, the Play helpers and the Host
 * that runs frames and commands. Each test first reaches a battle through Play.Battle or the menu
 * commands. It then changes players, castles and units in place and checks the results. Saving is
 * checked by reading the state string, loading scene 0, calling Game.LoadGame with the "Game2" key
 * and comparing the state again. Several tests set gold, crystals or leads by hand first, so that
 * only the rule under test decides the outcome.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle model: maps, turns, saving, leadership, combat, castles and production.
/// </summary>
public class BattleModelTests {
	[Fact]
	public void FirstBattleIsTheTutorialWithTheHumanAtTheFront() {
		// With no win yet, the battle is the tutorial with three players: the human first, and
		// among the others one computer army that is not barbarian.
		GameRenderer r = Play.Battle();
		Assert.Equal("Tutorial", r.map.mapName);
		Assert.Equal(1, Game.currentDay);
		Assert.Equal(3, Game.playerOrder.Count);
		Assert.Same(Play.Human, Game.playerOrder[0]);
		Assert.Same(Play.Human, Game.CurrentPlayer);
		// Of the map's 8 castles, 6 start with the barbarians.
		Assert.Equal(8, r.map.castles.Count);
		Assert.Equal(6, Play.Barbarians.castles.Count);
		Assert.Equal("Tribal Raiders", Game.playerOrder.Find(p => p.aiControlled && !p.barbarian).name);
		// InitCity finishes the first unit on the first day.
		Assert.Single(Play.Human.units);
	}

	[Fact]
	public void AfterAWinBattlesAreCroppedFromWorld1ByWorldSize() {
		// The expected width and height for world sizes 0, 1 and 2, indexed by s.
		int[] sizes = new int[] { 32, 48, 64 };
		for (int s = 0; s < 3; s++) {
			Play.Menu();
			// A win is recorded before each battle, and this is what moves New Battle off the
			// tutorial and onto World1.
			Unlockables.Instance.NewWin();
			Host.Command("click World Size " + s);
			Host.Command("click New Battle");
			Map map = Play.Renderer.map;
			Assert.Equal("World1", map.mapName);
			Assert.Equal(sizes[s], map.mapWidth);
			Assert.Equal(sizes[s], map.mapHeight);
			// The expected army count is a third of the castles, rounded down and capped at 7. For
			// example 30 castles give 10, capped to 7, which with the human makes 8 players.
			int armies = Mathf.Min(map.castles.Count / 3, 7);
			Assert.True(armies >= 3);
			Assert.Equal(armies + 1, Game.playerOrder.Count);
			Assert.False(Game.playerOrder[0].aiControlled);
		}
		// The last battle, size 2 at 64 by 64, has enough castles to reach the cap of 7 armies.
		Assert.Equal(7 + 1, Game.playerOrder.Count);
	}

	[Fact]
	public void ContinueRestoresTheSavedDayWithItsLeadersCountedOnce() {
		Play.Menu();
		// The single diamond pays for the Heroic bonus, which the later asserts show as one
		// warlord named Hero.
		Unlockables.Instance.diamonds = 1;
		Host.Command("click New Battle");
		Play.Click("Heroic");
		Play.Click("Start Battle");
		Play.EndTurn();
		// The state as the third day starts, before anyone has moved.
		Host.Command("click End Turn");
		// At most 20000 frames are run, so the loop ends even if the day never leaves 2.
		for (int i = 0; i < 20000 && Game.currentDay == 2; i++) {
			Host.Frame();
		}
		string before = Play.State();
		Assert.Equal(1, Play.Human.warlords.Count);
		Assert.Equal("Hero", Play.Human.warlords[0].data.name);

		// Reloading scene 0 drops the battle before the save is read back. An equal state string
		// therefore means the loaded day, with its single leader, matches what was saved rather
		// than adding to it.
		Host.LoadScene(0);
		Game.LoadGame("Game2");
		Assert.Equal(before, Play.State());
	}

	[Fact]
	public void ANewBattleSavesDayZeroAtTheStartOfTheRound() {
		Play.Battle();
		Play.EndTurn();
		Play.EndTurn();
		// The next battle must not keep the turn that the last one stopped at.
		Play.Menu();
		// New Battle writes a save at once. Loading it straight after, without ending a turn, must
		// give day 1 with the human to move.
		Host.Command("click New Battle");
		Host.LoadScene(0);
		Game.LoadGame("Game2");
		Assert.Equal(1, Game.currentDay);
		Assert.Same(Play.Human, Game.CurrentPlayer);
	}

	[Fact]
	public void ComputerPlayersPlayWholeDays() {
		Play.Menu();
		Unlockables.Instance.NewWin();
		Host.Command("click Difficulty 4");
		Host.Command("click New Battle");
		Play.Click("Start Battle");
		// A commander holds the human's capital while the human only ends turns.
		Play.Place("Paladin", Play.Human, 1, Play.Human.GetCapitol.position);
		// Each EndTurn must run every computer player and come back on the next day, so seven
		// passes take day 1 to day 8.
		for (int day = 2; day <= 8; day++) {
			Play.EndTurn();
			Assert.Equal(day, Game.currentDay);
		}
		int inField = 0;
		foreach (Player p in Game.playerOrder) {
			if (p.aiControlled) {
				// Only units standing on a tile without a castle count, so armies that stay in
				// their castles do not pass the final check.
				inField += p.units.FindAll(u => Game.Tile(u.position).castle == null).Count;
			}
		}
		Assert.True(inField > 0);
	}

	[Fact]
	public void ActionsSpendTheLeadsOfTheNearestLeaderThenTheCapital() {
		Play.Battle();
		Player human = Play.Human;
		Castle capital = human.GetCapitol;
		Pos field = new Pos(capital.position.x + 3, capital.position.y + 1);
		Pos far = new Pos(capital.position.x, capital.position.y + 9);
		// The capital starts with one lead, and while it lasts even a tile nine rows away can be
		// acted on.
		Assert.Equal(1, capital.leads);
		Assert.True(human.CanDoAction(far));

		// Two knights are placed beside the field tile and promoted with ample gold; the one
		// promoted first becomes chief warlord.
		Unit leader = Play.Place("Knight", human, 1, new Pos(capital.position.x + 4, capital.position.y + 1));
		Unit captain = Play.Place("Knight", human, 1, new Pos(capital.position.x + 4, capital.position.y + 2));
		human.gold = 5000;
		human.PromoteUnit(leader);
		human.PromoteUnit(captain);
		Assert.Same(leader, human.chiefWarlord);
		// Three actions on the same tile are paid in turn by the captain, then the leader, then
		// the capital, one lead each.
		human.DoAction(field);
		Assert.Equal(0, captain.leads);
		Assert.Equal(1, leader.leads);
		human.DoAction(field);
		Assert.Equal(0, leader.leads);
		Assert.Equal(1, capital.leads);
		human.DoAction(field);
		Assert.Equal(0, capital.leads);
		Assert.True(human.GetLeadershipBonus(field) > 0);

		// Without a leader in reach, the capital's spent leads end its actions in the field.
		Assert.False(human.CanDoAction(far));
	}

	[Fact]
	public void AttacksHitBothSidesAndAnEmptyCastleIsTaken() {
		GameRenderer r = Play.Battle();
		Player human = Play.Human;
		// Two leads cover the two actions in this test, the attack and the capture.
		human.GetCapitol.leads = 2;
		Unit knights = Play.Place("Knight", human, 4, new Pos(5, 3));
		Unit axer = Play.Place("Axer", Play.Barbarians, 2, new Pos(6, 3));
		// A preview changes nothing.
		Assert.Equal(-1, axer.DamageEffect(knights.EffectiveAttackPower));
		Assert.Equal(0, knights.DamageEffect(axer.EffectivePower));
		Assert.Equal(0, knights.damageTaken);

		// The attack takes the target tile and the destinations the map gives the knights. The
		// knights keep all 4 of their stack but record 3 damage, and cannot act again this turn.
		knights.DoAction(Game.Tile(axer.position), r.map.GetDestinations(knights));
		Assert.True(axer.stack <= 0);
		Assert.Null(Game.Tile(new Pos(6, 3)).unit);
		Assert.Equal(4, knights.stack);
		Assert.Equal(3, knights.damageTaken);
		Assert.False(knights.CanAct);

		// A castle with no defenders changes hands, and the unit stands at its corner whichever
		// of its tiles was chosen.
		Castle target = r.map.At(10, 2).castle;
		Unit rider = Play.Place("Rider", human, 1, new Pos(7, 3));
		// Tile (11, 3) belongs to the castle whose corner is (10, 2), and the rider ends on that
		// corner as its defender.
		rider.DoAction(r.map.At(11, 3), r.map.GetDestinations(rider));
		Assert.Same(human, target.side);
		Assert.Equal(10, rider.position.x);
		Assert.Equal(2, rider.position.y);
		Assert.Same(rider, target.Defender);
		Assert.Contains(target, human.castles);
		Assert.DoesNotContain(target, Play.Barbarians.castles);
	}

	[Fact]
	public void CastleUpgradesFollowTheirRulesAndCosts() {
		Play.Battle();
		Player human = Play.Human;
		Castle capital = human.GetCapitol;
		Assert.Equal(1, capital.Tower);

		human.gold = 400;
		// An upgrade is asked for by incrementing the property; below the walls cost it leaves
		// walls at 0.
		Assert.Equal(Castle.NOT_ENOUGH_GOLD, capital.UpgradeWalls);
		capital.Walls++;
		Assert.Equal(0, capital.Walls);

		human.gold = 10000;
		// The tower needs walls first, so this increment is refused. After walls it rises to 2,
		// and the gold check shows 500 spent on walls and 1000 on the tower.
		Assert.Equal(Castle.NEED_WALLS, capital.UpgradeTower);
		capital.Tower++;
		Assert.Equal(1, capital.Tower);
		capital.Walls++;
		capital.Tower++;
		Assert.Equal(2, capital.Tower);
		Assert.Equal(10000 - 500 - 1000, human.gold);
		// Only two of the three barracks increments take, because the third needs higher walls.
		// Together they spend 3500 of the 8500 left, which leaves 5000.
		capital.Barracks++;
		capital.Barracks++;
		Assert.Equal(Castle.NEED_WALLS, capital.UpgradeBarracks);
		capital.Barracks++;
		Assert.Equal(2, capital.Barracks);
		Assert.Equal(5000, human.gold);
		Assert.Equal(2500, capital.UpgradeCost);

		// Another castle stays a level below the capital.
		Castle other = Play.Barbarians.castles[0];
		human.AddCastle(other);
		// Walls and courtyard are raised in turn until the castle reports that it can go no
		// higher.
		while (other.CanUpgrade) {
			other.Walls++;
			other.Courtyard++;
		}
		Assert.Equal(capital.Level - 1, other.Level);
	}

	[Fact]
	public void CastlesProduceEachDayAndNewOptionsCostCrystals() {
		Play.Battle();
		Player human = Play.Human;
		Castle capital = human.GetCapitol;
		Assert.Equal("Stabber", capital.CurrentProduction.name);
		// Level 1 makes 2 a day and a Stabber costs 6 plus one per Stabber owned.
		Assert.Equal("3 Turns", capital.ProductionString());
		Assert.Equal(7, capital.BuildCost);

		// An advanced unit is paid for with a crystal the first time it is chosen.
		capital.SetProduction(UnitData.Of("Crusader"));
		Assert.Equal("Stabber", capital.CurrentProduction.name);
		Unlockables.Instance.crystals = 1;
		capital.SetProduction(UnitData.Of("Crusader"));
		Assert.Equal("Crusader", capital.CurrentProduction.name);
		Assert.Equal(0, Unlockables.Instance.crystals);
		// Once paid for, Crusader can be switched away from and back to with crystals already at
		// 0.
		capital.SetProduction(UnitData.Of("Stabber"));
		capital.SetProduction(UnitData.Of("Crusader"));
		Assert.Equal("Crusader", capital.CurrentProduction.name);

		// The next Stabber joins the one in the courtyard after three more days.
		capital.SetProduction(UnitData.Of("Stabber"));
		// The countdown falls one turn each day. At "x 1" the stack is still 1, and after the next
		// day the new Stabber has merged into the existing unit rather than forming a second one.
		Play.EndTurn();
		Assert.Equal("2 Turns", capital.ProductionString());
		Play.EndTurn();
		Assert.Equal("x 1", capital.ProductionString());
		Assert.Equal(1, human.units[0].stack);
		Play.EndTurn();
		Assert.Single(human.units);
		Assert.Equal(2, human.units[0].stack);
	}

	[Fact]
	public void PromotionCostsGoldAndIsCappedByPower() {
		Play.Battle();
		Player human = Play.Human;
		Unit stabber = human.units[0];
		// 999 gold is below the first rank's cost, which the drop from 2500 to 1500 shows to be
		// 1000.
		human.gold = 999;
		Assert.False(human.CanPromote(stabber));
		human.gold = 2500;
		human.PromoteUnit(stabber);
		Assert.Equal(1500, human.gold);
		Assert.Equal(1, stabber.Leadership);
		Assert.Same(stabber, human.chiefWarlord);
		Assert.Contains(stabber, human.warlords);
		// The second rank costs 2 x 250 x power.
		human.PromoteUnit(stabber);
		// Gold falls from 1500 to 500, so the second rank costs 1000.
		Assert.Equal(500, human.gold);
		Assert.Equal(2, stabber.Leadership);
		Assert.Single(human.warlords);
		human.gold = 100000;
		// Even with ample gold, a third rank is refused, and so is a first rank for a Troll.
		Assert.False(human.CanPromote(stabber));
		Assert.False(human.CanPromote(Play.Place("Troll", human, 1, new Pos(5, 3))));
	}
}
