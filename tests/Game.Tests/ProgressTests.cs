/*
 * Checks progress that lasts between battles by setting fields of the shared Unlockables instance
 * directly and asserting what its methods return and change. Each test first calls Play.Menu,
 * directly or through Play.Battle, which wipes that instance and clears both saved games, so no
 * test depends on another's leftovers.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Progress between battles: rewards, runes, crystals and the shop's list.
/// </summary>
public class ProgressTests {
	[Fact]
	public void AWinPaysItsRewardsAndTwoRunesNeverAskForTheSameLastOne() {
		Play.Battle();
		Game.winner = Play.Human;
		Unlockables u = Unlockables.Instance;
		u.NewWin();
		u.NewWin();
		// Every rune but the first is unlocked here, so rune 0 is the only one a reward can still
		// grant.
		for (int i = 1; i < Unlockables.runeNames.Length; i++) {
			u.runesUnlocked[i] = true;
		}
		// Difficulty 3 on world size 1 puts a rune under 10 in the pool beside the first rune.
		for (int i = 0; i < 60; i++) {
			// Rune 0 is locked again on each pass, so all 60 draws start from the same state.
			u.runesUnlocked[0] = false;
			int crystals = u.crystals;
			List<Unlockables.Reward> rewards = u.GetWinRewards(3, 1);
			Assert.Equal(Unlockables.RUNE, rewards[0].type);
			Assert.Equal(0, rewards[0].amount);
			Assert.True(u.runesUnlocked[0]);
			Assert.Equal(1, rewards.FindAll(r => r.type == Unlockables.RUNE).Count);
			int paid = 0;
			foreach (Unlockables.Reward r in rewards) {
				if (r.type == Unlockables.CRYSTAL || r.type == Unlockables.BIG_CRYSTAL || r.type == Unlockables.GIANT_CRYSTAL) {
					paid += r.amount;
				}
			}
			// The crystal rewards are already added to the total when GetWinRewards returns.
			Assert.Equal(crystals + paid, u.crystals);
		}
	}

	[Fact]
	public void RunesAreBoughtWithDiamondsAndAtMostFiveAreActive() {
		Play.Menu();
		Unlockables u = Unlockables.Instance;
		for (int i = 0; i < 6; i++) {
			u.runesUnlocked[i] = true;
		}
		Assert.Equal(5, u.NewRuneCost);
		Assert.False(u.UnlockRune(0));
		Assert.False(u.runesPurchased[0]);

		// 385 diamonds is exactly enough for the six purchases, as the balance of 0 below shows.
		u.diamonds = 5 + 10 + 20 + 50 + 100 + 200;
		for (int i = 0; i < 6; i++) {
			Assert.True(u.UnlockRune(i));
			u.SelectRune(i);
		}
		Assert.Equal(0, u.diamonds);
		// Selecting a sixth rune drops the earliest one, rune 0, which HasRune then reports as
		// inactive.
		Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, u.activeRunes);
		Assert.False(Unlockables.HasRune(0));
		// Selecting an already active rune deselects it.
		u.SelectRune(3);
		Assert.Equal(new List<int> { 1, 2, 4, 5 }, u.activeRunes);
	}

	[Fact]
	public void CrystalsBuyOnlyWhatTheyCover() {
		Play.Menu();
		Unlockables u = Unlockables.Instance;
		u.crystals = 99;
		Assert.False(u.BuyWithCrystal(100));
		Assert.Equal(99, u.crystals);
		Assert.True(u.BuyWithCrystal(99));
		Assert.Equal(0, u.crystals);
		// Each capture chest gives 1 or 5 crystals by position; 10 once giant crystals are owned.
		Assert.Equal(0, u.GainCaptureCrystal(4));
		Assert.Equal(1, u.GainCaptureCrystal(5));
		// Starting from 0 crystals, the two chests add 6 in all.
		Assert.Equal(6, u.crystals);
		u.unlockedGiantCrystals = true;
		Assert.Equal(2, u.GainCaptureCrystal(5));
		Assert.Equal(16, u.crystals);
	}

	[Fact]
	public void TheShopListsTheCrystalItemsThatCanBeBought() {
		Play.Menu();
		Play.Click("Shop");
		string shop = Play.Screen();
		Assert.Contains("Unlock Forest Dwellers", shop);
		Assert.Contains("Unlock Mountain Folk", shop);
		Assert.DoesNotContain("Unlock Tribal Raiders", shop);
		Assert.DoesNotContain("15 diamonds", shop);

		// Some items are offered only once the player has enough of something.
		Unlockables.Instance.crystals = 2500;
		Unlockables.Instance.HandlePurchase("f1");
		// The page is set again and a frame is run, so Screen reads a fresh drawing of the shop.
		GameSetup.viewedPage = GameSetup.SHOP;
		Host.Frame();
		shop = Play.Screen();
		Assert.Contains("Unlock Tribal Raiders", shop);
		Assert.DoesNotContain("Unlock Forest Dwellers", shop);
	}
}
