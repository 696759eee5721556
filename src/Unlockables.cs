/*
 * Keeps one lazily created progress record, reached through Instance, whose Setup zeroes every
 * field before Load overwrites them from PlayerPrefs. Game events come in through NewGame, NewWin,
 * GetWinRewards, the crystal and diamond purchases and HandlePurchase. Most of these paths end in
 * Save, which writes the whole record as one SaveData string under "Unlocks". The score and power
 * histories are stored separately as pipe-separated lists. Score, ChallengeDifficulty and the
 * percentage strings are recomputed on each read from games, wins and totalChallenge.
 */
using UnityEngine;
using System.Collections.Generic;

public class Unlockables
{
	private int games = 0;
	private int wins = 0;
	/// <summary>
	/// Running sum of each started game's world size plus twice its difficulty. Divided by games,
	/// it gives the average challenge used by Score, ChallengeDifficulty and RatingString.
	/// </summary>
	private int totalChallenge = 0;

	/// <summary>
	/// Parallel histories: each win appends Score and ChallengeDifficulty at the same index, and
	/// both lists are trimmed together.
	/// </summary>
	public List<int> scoreGraph;
	public List<int> powerGraph;

	private static Unlockables instance;
	private bool noAds = false;

	/// <summary>
	/// Both arrays are indexed by player id and sized from Player.playerNames in Setup. Only player
	/// 0 starts at level 1; the others start at 0.
	/// </summary>
	private int[] playerXp;
	public int[] playerLevels;
	private int diamonds_ = 0;
	private static bool DiamondsLoaded = false;
	public int crystals = 0;
	/// <summary>
	/// Indexed by rune id, as in runeNames. Save folds unlocked, purchased and active into a single
	/// status per rune.
	/// </summary>
	public bool[] runesUnlocked;
	public bool[] runesPurchased;
	public List<int> activeRunes;
	/// <summary>
	/// Gold rewards stop being offered once this reaches 9000, and GetWinRewards clamps it to 9000
	/// after paying out.
	/// </summary>
	public int initialGoldBoost = 0;

	public bool unlockedGiantCrystals = false;

	/// <summary>
	/// Indexed by how many runes are already purchased; for example, with two bought, the next
	/// costs 20 diamonds.
	/// </summary>
	private int[] runeCosts = new int[] { 5, 10, 20, 50, 100, 200, 300, 400, 500, 750, 1000, 1000, 1000, 1000, 1000 };

	public void NewGame()
	{
		games += 1;
		// Challenge is credited when a game starts, so lost games still count toward the average.
		// For example, world size 2 on difficulty 3 adds 8.
		totalChallenge += Game.worldSize + Game.difficultySetting * 2;
		Save();
	}

	public void NewWin()
	{
		wins += 1;

		// Defaults to 5 when the key is absent, so the first win stores 4.
		int rateCounter = PlayerPrefs.GetInt("WinsBeforeRate", 5);
		PlayerPrefs.SetInt("WinsBeforeRate", rateCounter - 1);

		// Runs after wins is incremented, so the recorded score already includes this win.
		SaveScore();
		Save();
	}

	public void SaveScore()
	{
		if (scoreGraph == null)
		{
			scoreGraph = new List<int>();
			powerGraph = new List<int>();
		}

		scoreGraph.Add(Score);
		powerGraph.Add(ChallengeDifficulty);
		// Keeps only the latest 60 entries by dropping the oldest from both lists at once.
		if (scoreGraph.Count > 60)
		{
			scoreGraph.RemoveAt(0);
			powerGraph.RemoveAt(0);
		}

		// Each value is prefixed with a pipe, so [0, 12] becomes "|0|12". Load skips the empty
		// piece before the first pipe.
		string scoreString = "";
		foreach (int value in scoreGraph)
		{
			scoreString += "|" + value;
		}

		string powerString = "";
		foreach (int value in powerGraph)
		{
			powerString += "|" + value;
		}

		PlayerPrefs.SetString("Graph", scoreString);
		PlayerPrefs.SetString("Power", powerString);
		PlayerPrefs.Save();
	}

	public string UnlockPercentage
	{
		get
		{
			// Counts one point per unlocked rune, one per purchased rune and two per hero level,
			// plus crystal and gold-boost terms, over a total of 127, starting from -1. For
			// example, one unlocked rune and only player 0 at level 1 gives 2, and 2*100/127 = 1%.
			int unlocked = -1;
			foreach (bool r in runesUnlocked)
			{
				if (r)
				{
					unlocked++;
				}
			}

			foreach (bool r in runesPurchased)
			{
				if (r)
				{
					unlocked++;
				}
			}

			foreach (int p in playerLevels)
			{
				unlocked += 2 * p;
			}

			int total = 112;

			if (crystals < 100000)
			{
				unlocked += crystals * 5 / 100000;
			}
			else
			{
				unlocked += 5;
			}

			total += 5;

			if (initialGoldBoost < 9000)
			{
				unlocked += initialGoldBoost * 10 / 9000;
			}
			else
			{
				unlocked += 10;
			}

			total += 10;

			return (unlocked * 100 / total) + "%";
		}
	}

	public bool NoAds
	{
		get
		{
			return true;
		}
	}

	public int Games
	{
		get
		{
			return games;
		}
	}

	public int Wins
	{
		get
		{
			return wins;
		}
	}

	/// <summary>
	/// Counts unlocked runes only; purchased or active state is not considered.
	/// </summary>
	public int Runes
	{
		get
		{
			int count = 0;
			foreach (bool rune in runesUnlocked)
			{
				if (rune)
				{
					count++;
				}
			}

			return count;
		}
	}

	public string WinPercentage
	{
		get
		{
			if (games == 0)
			{
				return "- %";
			}

			// Integer percent, truncated: 3 wins out of 7 games gives 42%.
			return ((wins * 100) / games) + "%";
		}
	}

	public int ChallengeDifficulty
	{
		get
		{
			if (games == 0)
			{
				return 0;
			}

			// Average challenge scaled by 1.1 in integer math and capped at 10. For example,
			// totalChallenge 24 over 3 games gives 264/30 = 8.
			int result = (totalChallenge * 11) / (games * 10);
			if (result > 10)
			{
				return 10;
			}

			return result;
		}
	}

	public int Score
	{
		get
		{
			if (games == 0)
			{
				return 0;
			}

			// The multiplier is 0.9 times the average challenge plus 1. Below 100 games, the
			// multiply and divide by games cancel. Example: totalChallenge 24, 3 games, 2 wins
			// gives multi 8.2 and 8.2²×3 = 201.72, then (int) plus wins = 203. From 100 games on,
			// the result is scaled by 100/games instead.
			float multi = (float)(totalChallenge * 9) / (games * 10) + 1f;
			float score = multi * multi * (1 + wins);
			if (games < 100)
			{
				score *= games;
			}
			else
			{
				score *= 100;
			}

			return (int)(score / games) + wins;
		}
	}

	public string RatingString
	{
		get
		{
			if (games == 0)
			{
				return string.Empty;
			}
			// Same computation as Score, but without the trailing wins term.
			float multi = (float)(totalChallenge * 9) / (games * 10) + 1f;
			float score = multi * multi * (1 + wins);
			if (games < 100)
			{
				score *= games;
			}
			else
			{
				score *= 100;
			}
			score = score / games;

			string rating = "-";
			if (games > 0)
			{
				// totalChallenge / games is integer division before the float conversion, so the
				// average is truncated. Averages below 5 map linearly from 50% to 100%, and each
				// point above 5 adds 20%: an average of 2 gives 70%, and 7 gives 140%.
				float diff = totalChallenge / games;
				if (diff < 5)
				{
					rating = (int)(diff * 50 / 5 + 50) + "%";
				}
				else
				{
					rating = (int)((diff - 5) * 100 / 5 + 100) + "%";
				}
			}

			return "Win ratio: " + (wins * 100 / games) + "%\nRating: " + rating + "\nScore: " + (int)score;
		}
	}

	public static bool showXPromote = false;
	public static Unlockables Instance
	{
		get
		{
			// The first access builds the instance and runs Setup, which reads PlayerPrefs.
			if (instance == null)
			{
				instance = new Unlockables();
				instance.Setup();
			}

			return instance;
		}
	}

	/// <summary>
	/// Codes stored in Reward.type. BIG_CRYSTAL and GIANT_CRYSTAL only arise when GetWinRewards
	/// converts a CRYSTAL reward.
	/// </summary>
	public const int GOLD = 0;
	public const int CRYSTAL = 1;
	public const int RUNE = 2;
	public const int XP = 3;
	public const int DIAMOND = 4;
	public const int BIG_CRYSTAL = 5;
	public const int GIANT_CRYSTAL = 6;

	/// <summary>
	/// Adds XP without checking the level or saving.
	/// </summary>
	public void GainXp(int playerId, int xp)
	{
		playerXp[playerId] += xp;
	}

	/// <summary>
	/// The position's remainder picks the crystal size: group 0 gives 1, group 1 gives 5 and group
	/// 2 gives 10. Position 5 yields group 1 (+5), or group 2 (+10) once giant crystals are
	/// unlocked. The group is returned to the caller; nothing is saved here.
	/// </summary>
	public int GainCaptureCrystal(int position)
	{
		int group;
		if (!unlockedGiantCrystals)
		{
			group = position % 2;
		}
		else
		{
			group = position % 3;
		}

		int amount = 0;

		if (group == 0)
		{
			amount = 1;
		}

		if (group == 1)
		{
			amount = 5;
		}

		if (group == 2)
		{
			amount = 10;
		}

		crystals += amount;
		return group;
	}

	private void CheckLevelUp(int playerId)
	{
		int newLevel = playerLevels[playerId];
		if (newLevel < MaxLevel)
		{
			int xp = RequiredXp(newLevel);
			if (playerXp[playerId] >= xp)
			{
				playerXp[playerId] -= xp;
				playerLevels[playerId] += 1;
				Handheld.Vibrate();
			}
		}
	}

	public static int MaxLevel
	{
		get
		{
			return 6;
		}
	}

	/// <summary>
	/// XP needed to advance from the given level. It is 0 for level 0 and for level 6 or above.
	/// </summary>
	private int RequiredXp(int level)
	{
		if (level == 1)
		{
			return 50;
		}

		if (level == 2)
		{
			return 200;
		}

		if (level == 3)
		{
			return 1000;
		}

		if (level == 4)
		{
			return 5000;
		}

		if (level == 5)
		{
			return 25000;
		}

		return 0;
	}

	public float xpRatio(int playerId)
	{
		return (float)playerXp[playerId] / RequiredXp(playerLevels[playerId]);
	}

	/// <summary>
	/// Two crystals per missing XP point. Level 2 with 150 XP needs (200-150)*2 = 100.
	/// </summary>
	public int RequiredCrystals(int playerId)
	{
		int required = RequiredXp(playerLevels[playerId]);
		int missing = required - playerXp[playerId];
		if (missing < 0)
		{
			return 0;
		}

		return missing * 2;
	}

	/// <summary>
	/// Adds half the missing XP, rounded down, which halves the remaining crystal cost. Level 3
	/// with 200 XP gains 400, so RequiredCrystals drops from 1600 to 800. Saving is left to the
	/// caller.
	/// </summary>
	public void HalveCrystals(int playerId)
	{
		int required = RequiredXp(playerLevels[playerId]);
		int missing = required - playerXp[playerId];
		playerXp[playerId] += missing / 2;
	}

	public bool CanUnlockPlayerWithCrystal(int playerId)
	{
		return playerId < 3;
	}

	public int RequiredCrystalsToUnlockPlayer(int playerId)
	{
		if (playerId == 1)
		{
			return 100;
		}
		if (playerId == 2)
		{
			return 250;
		}

		return 0;
	}

	/// <summary>
	/// Deducts and saves only when affordable; on failure, crystals stay unchanged.
	/// </summary>
	public bool BuyWithCrystal(int cost)
	{
		if (crystals >= cost)
		{
			crystals -= cost;
			Save();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Refunds one diamond per active game bonus, then clears all five flags. For example, greed
	/// and power set give +2.
	/// </summary>
	public void RevertBonuses()
	{
		int count = 0;
		if (Game.heroic)
		{
			count += 1;
		}

		if (Game.greed)
		{
			count += 1;
		}

		if (Game.growth)
		{
			count += 1;
		}

		if (Game.power)
		{
			count += 1;
		}

		if (Game.reward)
		{
			count += 1;
		}

		Game.heroic = false;
		Game.greed = false;
		Game.growth = false;
		Game.power = false;
		Game.reward = false;

		diamonds += count;
		Save();
	}

	public bool BuyWithDiamonds(int cost)
	{
		if (diamonds >= cost)
		{
			diamonds -= cost;
			Save();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Discards current XP and grants diamonds equal to the level before the increment, so level 3
	/// to 4 pays 3. Does nothing at MaxLevel.
	/// </summary>
	public void LevelUpPlayer(int playerId)
	{
		if (playerLevels[playerId] < MaxLevel)
		{
			playerXp[playerId] = 0;
			diamonds += playerLevels[playerId];

			playerLevels[playerId] += 1;
			Save();
		}
	}

	public int NewRuneCost
	{
		get
		{
			int cost = 0;
			foreach (bool bought in runesPurchased)
			{
				if (bought)
				{
					cost++;
				}
			}

			return runeCosts[cost];
		}
	}

	public bool UnlockRune(int i)
	{
		// BuyWithDiamonds already saves on success; the later Save also records the purchased
		// flag.
		if (BuyWithDiamonds(NewRuneCost))
		{
			runesPurchased[i] = true;
			Save();

			return true;
		}

		return false;
	}

	/// <summary>
	/// Toggles membership, keeping at most five active runes by dropping the oldest. For example,
	/// [2,5,7,9,11] plus 3 becomes [5,7,9,11,3].
	/// </summary>
	public void SelectRune(int i)
	{
		if (activeRunes.Contains(i))
		{
			activeRunes.Remove(i);
		}
		else
		{
			if (activeRunes.Count >= 5)
			{
				activeRunes.RemoveAt(0);
			}

			activeRunes.Add(i);
		}

		Save();
	}

	/// <summary>
	/// True when any rune below the bound is still locked. The parameter hides the MaxLevel
	/// property inside this method.
	/// </summary>
	private bool AvailiableRune(int MaxLevel)
	{
		for (int i = 0; i < MaxLevel; i++)
		{
			if (!runesUnlocked[i])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Picks uniformly among locked runes below the bound. Callers check AvailiableRune with the
	/// same bound first, because an empty list makes the index out of range.
	/// </summary>
	private int FindNewRune(int MaxLevel)
	{
		List<int> available = new List<int>();

		for (int i = 0; i < MaxLevel; i++)
		{
			if (!runesUnlocked[i])
			{
				available.Add(i);
			}
		}

		int index = Random.Range(0, available.Count);

		return available[index];
	}

	public List<Reward> GetWinRewards(int difficulty, int mapSize)
	{
		// Example: difficulty 3 on map size 1 gives challenge 7.
		int challenge = difficulty * 2 + mapSize;
		List<Reward> pool = new List<Reward>();
		// Rune and diamond rewards collect here and get the first draw before the ordinary pool.
		List<Reward> reservePool = new List<Reward>();

		// Low difficulties add two copies each of small gold, XP and crystal, and the duplicates
		// raise their odds of being drawn.
		if (difficulty < 2)
		{
			if (challenge >= 0 && initialGoldBoost < 9000)
			{
				pool.Add(Reward.Create(GOLD, 1));
			}
			if (challenge >= 0)
			{
				pool.Add(Reward.Create(XP, 10));
			}
			if (challenge >= 0)
			{
				pool.Add(Reward.Create(CRYSTAL, 1));
			}
			if (challenge >= 0 && initialGoldBoost < 9000)
			{
				pool.Add(Reward.Create(GOLD, 1));
			}
			if (challenge >= 0)
			{
				pool.Add(Reward.Create(XP, 10));
			}
			if (challenge >= 0)
			{
				pool.Add(Reward.Create(CRYSTAL, 1));
			}
		}
		if (challenge >= 2 && initialGoldBoost < 9000)
		{
			pool.Add(Reward.Create(GOLD, 2));
		}
		if (challenge >= 2)
		{
			pool.Add(Reward.Create(XP, 25));
		}
		if (challenge >= 2)
		{
			pool.Add(Reward.Create(CRYSTAL, 5));
		}
		if (challenge >= 2)
		{
			pool.Add(Reward.Create(XP, 25));
		}
		if (challenge >= 2)
		{
			pool.Add(Reward.Create(CRYSTAL, 5));
		}
		if (mapSize >= 1 && AvailiableRune(5) && challenge < 6 && wins > 1)
		{
			reservePool.Add(Reward.Create(RUNE, 5));
		}
		if (challenge >= 5 && initialGoldBoost < 9000)
		{
			pool.Add(Reward.Create(GOLD, 5));
		}
		if (challenge >= 5)
		{
			pool.Add(Reward.Create(XP, 50));
		}
		if (challenge >= 5)
		{
			pool.Add(Reward.Create(CRYSTAL, 10));
		}
		if (challenge >= 6 && mapSize >= 1 && AvailiableRune(10) && challenge < 9 && wins > 1)
		{
			pool.Add(Reward.Create(RUNE, 10));
		}
		if (challenge >= 7 && initialGoldBoost < 9000)
		{
			pool.Add(Reward.Create(GOLD, 10));
		}
		if (challenge >= 7)
		{
			pool.Add(Reward.Create(XP, 100));
		}
		if (challenge >= 7)
		{
			pool.Add(Reward.Create(CRYSTAL, 25));
		}
		if (challenge >= 8 && mapSize >= 1 && AvailiableRune(15) && wins > 1)
		{
			reservePool.Add(Reward.Create(RUNE, 15));
		}

		// Award list
		List<Reward> rewards = new List<Reward>();
		// Taken before reserve items are merged in. Each draw decrements it, which caps draws so
		// none run on an empty pool.
		int rewardCount = pool.Count;

		// While rune 0 is locked and wins exceed one, rune 0 is the guaranteed first reward (bound
		// 1), and the reserve pool is discarded.
		if (AvailiableRune(1) && wins > 1)
		{
			rewards.Add(Reward.Create(RUNE, 1));
		}
		else
		{
			if (challenge >= 4)
			{
				reservePool.Add(Reward.Create(DIAMOND, 1));
			}
			if (challenge >= 5)
			{
				reservePool.Add(Reward.Create(DIAMOND, 2));
			}
			if (challenge >= 7)
			{
				reservePool.Add(Reward.Create(DIAMOND, 3));
			}

			// One random reserve item is taken first, and the rest join the pool for the later
			// draws.
			if (reservePool.Count > 0)
			{
				// Award first from reserve pool if there is anything in it.
				if (rewardCount > 0)
				{
					Reward reward = reservePool[Random.Range(0, reservePool.Count)];
					rewards.Add(reward);
					reservePool.Remove(reward);
					rewardCount--;
				}

				pool.AddRange(reservePool);
			}
			else if (rewardCount > 0)
			{
				Reward reward = pool[Random.Range(0, pool.Count)];
				rewards.Add(reward);
				pool.Remove(reward);
				rewardCount--;
			}
		}

		// The reward bonus and the LEGACY rune each add one extra draw, on top of the two below.
		if (Game.reward && rewardCount > 0)
		{
			Reward reward = pool[Random.Range(0, pool.Count)];
			rewards.Add(reward);
			pool.Remove(reward);
			rewardCount--;
		}

		if (HasRune(LEGACY) && rewardCount > 0)
		{
			Reward reward = pool[Random.Range(0, pool.Count)];
			rewards.Add(reward);
			pool.Remove(reward);
			rewardCount--;
		}

		if (rewardCount > 0)
		{
			Reward reward = pool[Random.Range(0, pool.Count)];
			rewards.Add(reward);
			pool.Remove(reward);
			rewardCount--;
		}

		if (rewardCount > 0)
		{
			Reward reward = pool[Random.Range(0, pool.Count)];
			rewards.Add(reward);
			pool.Remove(reward);
		}

		// Modify rewards
		foreach (Reward reward in rewards.ToArray())
		{
			// A second rune reward finds none left under its bound once the first took the last.
			if (reward.type == RUNE && !AvailiableRune(reward.amount))
			{
				rewards.Remove(reward);
				continue;
			}
			if (reward.type == RUNE)
			{
				// For runes, amount held the bound; it is replaced by the chosen index. RUNE 10
				// becomes some locked index from 0 to 9.
				reward.amount = FindNewRune(reward.amount);
			}

			if (reward.type == CRYSTAL ||
				reward.type == DIAMOND ||
				reward.type == GOLD ||
				reward.type == XP)
			{
				// Map size 2 multiplies numeric rewards by 5 before the crystal-size roll.
				if (mapSize == 2)
				{
					reward.amount *= 5;
				}
			}

			if (reward.type == CRYSTAL)
			{
				// Crystals roll a size: group 1 becomes BIG at ×5, and group 2 (only with giant
				// unlocked) becomes GIANT at ×10. Crystal 5 on map size 2 rolled big pays 125.
				int group;
				if (!unlockedGiantCrystals)
				{
					group = Random.Range(0, 2);
				}
				else
				{
					group = Random.Range(0, 3);
				}

				if (group == 1)
				{
					reward.type = BIG_CRYSTAL;
					reward.amount *= 5;
				}

				if (group == 2)
				{
					reward.type = GIANT_CRYSTAL;
					reward.amount *= 10;
				}
			}

			// Give reward
			if (reward.type == CRYSTAL)
			{
				crystals += reward.amount;
			}

			if (reward.type == BIG_CRYSTAL)
			{
				crystals += reward.amount;
			}

			if (reward.type == GIANT_CRYSTAL)
			{
				crystals += reward.amount;
			}

			if (reward.type == XP)
			{
				// XP goes to the winning player's id.
				playerXp[Game.winner.playerId] += reward.amount;
			}

			if (reward.type == DIAMOND)
			{
				diamonds += reward.amount;
			}

			if (reward.type == RUNE)
			{
				runesUnlocked[reward.amount] = true;
			}

			if (reward.type == GOLD)
			{
				initialGoldBoost += reward.amount;
			}
		}

		// The clamp runs after payout, so one gold reward can overshoot before being cut back.
		if (initialGoldBoost > 9000)
		{
			initialGoldBoost = 9000;
		}

		// The default of 10 makes the first call trigger and reset to 0. After that, it triggers
		// every tenth call. showXPromote itself is not persisted.
		int promoCounter = PlayerPrefs.GetInt("XPromo", 10) + 1;
		if (promoCounter >= 10)
		{
			promoCounter = 0;
			showXPromote = true;
		}

		PlayerPrefs.SetInt("XPromo", promoCounter);

		Save();

		return rewards;
	}

	/// <summary>
	/// Array positions match the rune id constants below. The length sizes the rune arrays in
	/// Setup, and runeDescription runs parallel to it.
	/// </summary>
	public static string[] runeNames = new string[] {
		"Vison Orb",
		"Lookout Tower",
		"Regimented March", "Deep Mining", "Forced Recruitment", "Iron Walls", "Siege Warfare", "Wing Grease", "Training Halls", "Army Standard", "Wild Call", "City Breakers", "Heroic Might", "Swarm Tactics", "Lasting Legacy" };
	public static string[] runeDescription = new string[] {
		"Map Fog Removed",
		"Tower Command Expanded",
		"+1 Infantry Move", "Extra Castle Gold", "Faster Unit Creation", "+1 Wall Bonus", "Unlocked Seige Unit", "+1 Flying Move", "Bonus to Barrack Trainer", "Cheaper Leadership", "+1 Beast Strength", "+1 City Attack", "+1 Hero Strength", "Size 5 Stacks", "Additional Battle Reward" };

	public static int VISION = 0;
	public static int LOOKOUT = 1;
	public static int MARCH = 2;
	public static int MINING = 3;
	public static int RECRUITMENT = 4;
	public static int IRONWALL = 5;
	public static int SIEGE = 6;
	public static int WINGS = 7;
	public static int TRAINING = 8;
	public static int LEADERSHIP = 9;
	public static int WILDCALL = 10;
	public static int CITYBREAK = 11;
	public static int HEROICMIGHT = 12;
	public static int SWARM = 13;
	public static int LEGACY = 14;

	/// <summary>
	/// Resets the stored graphs and writes the "XXX" marker before Setup, so Load finds no save and
	/// keeps the zeroed values.
	/// </summary>
	public void Wipe()
	{
		Shop.Reset();

		scoreGraph = new List<int>();
		scoreGraph.Add(0);

		powerGraph = new List<int>();
		powerGraph.Add(0);

		PlayerPrefs.SetString("Graph", "|0");
		PlayerPrefs.SetString("Power", "|0");

		PlayerPrefs.SetString("Unlocks", "XXX");
		PlayerPrefs.Save();

		Setup();
	}

	/// <summary>
	/// Arrays must exist before Load, which writes into them by index using the saved counts.
	/// </summary>
	private void Setup()
	{
		playerXp = new int[Player.playerNames.Length];
		playerLevels = new int[Player.playerNames.Length];
		playerLevels[0] = 1;
		runesUnlocked = new bool[runeNames.Length];
		runesPurchased = new bool[runeNames.Length];
		activeRunes = new List<int>();
		initialGoldBoost = 0;
		diamonds_ = 0;
		crystals = 0;

		games = 0;
		wins = 0;
		totalChallenge = 0;

		Load();
	}

	public void Save()
	{
		// The layout is: player count, then level and XP pairs; rune count, then one status per
		// rune (3 active, 2 purchased, 1 unlocked, 0 locked); then diamonds, crystals, gold boost,
		// giant flag, games, wins and totalChallenge. Load reads in this exact order. Active-rune
		// order is not kept, so activeRunes is rebuilt in index order.
		SaveData saveData = SaveData.New;

		saveData.Put(playerLevels.Length);
		for (int i = 0; i < playerLevels.Length; i++)
		{
			saveData.Put(playerLevels[i]);
			saveData.Put(playerXp[i]);
		}

		saveData.Put(runesUnlocked.Length);
		for (int i = 0; i < runesUnlocked.Length; i++)
		{
			if (activeRunes.Contains(i))
			{
				saveData.Put(3);
			}
			else if (runesPurchased[i])
			{
				saveData.Put(2);
			}
			else if (runesUnlocked[i])
			{
				saveData.Put(1);
			}
			else
			{
				saveData.Put(0);
			}
		}

		saveData.Put(diamonds);
		saveData.Put(crystals);
		saveData.Put(initialGoldBoost);
		saveData.Put(unlockedGiantCrystals);

		saveData.Put(games);
		saveData.Put(wins);
		saveData.Put(totalChallenge);

		PlayerPrefs.SetString("Unlocks", saveData.Get());
		PlayerPrefs.Save();
	}

	private void Load()
	{
		// Parse errors are swallowed, leaving whatever was parsed so far. A missing key falls back
		// to "|0", which gives [0].
		try
		{
			string graph = PlayerPrefs.GetString("Graph", "|0");
			string[] values = graph.Split('|');
			scoreGraph = new List<int>();

			for (int i = 1; i < values.Length; i++)
			{
				scoreGraph.Add(int.Parse(values[i]));
			}
		}
		catch (System.Exception)
		{
		}

		try
		{
			string graph = PlayerPrefs.GetString("Power", "|0");
			string[] values = graph.Split('|');
			powerGraph = new List<int>();

			for (int i = 1; i < values.Length; i++)
			{
				powerGraph.Add(int.Parse(values[i]));
			}
		}
		catch (System.Exception)
		{
		}

		string save = PlayerPrefs.GetString("Unlocks", "XXX");
		// "XXX" marks no saved progress, as written by Wipe.
		if (save == "XXX")
		{
			DiamondsLoaded = true;
			// No save, initial values aleady set.
			return;
		}

		SaveData saveData = SaveData.Load(save);

		int playerCount = saveData.LoadInt;
		for (int i = 0; i < playerCount; i++)
		{
			playerLevels[i] = saveData.LoadInt;
			playerXp[i] = saveData.LoadInt;
		}

		int runeCount = saveData.LoadInt;
		for (int i = 0; i < runeCount; i++)
		{
			int status = saveData.LoadInt;
			if (status == 0)
			{
				runesUnlocked[i] = false;
				runesPurchased[i] = false;
			}

			if (status == 1)
			{
				runesUnlocked[i] = true;
				runesPurchased[i] = false;
			}

			if (status == 2)
			{
				runesUnlocked[i] = true;
				runesPurchased[i] = true;
			}

			if (status == 3)
			{
				runesUnlocked[i] = true;
				runesPurchased[i] = true;
				activeRunes.Add(i);
			}
		}

		diamonds_ = saveData.LoadInt;
		crystals = saveData.LoadInt;
		initialGoldBoost = saveData.LoadInt;
		unlockedGiantCrystals = saveData.LoadBool;

		games = saveData.LoadInt;
		wins = saveData.LoadInt;
		totalChallenge = saveData.LoadInt;

		// The ads flag lives under its own key, separate from the Unlocks string.
		noAds = PlayerPrefs.GetInt("NoAds", 0) == 1;
		DiamondsLoaded = true;
	}

	public int diamonds
	{
		get
		{
			return diamonds_;
		}
		set
		{
			diamonds_ = value;
		}
	}

	/// <summary>
	/// True once rune 0 has been unlocked.
	/// </summary>
	public static bool ShowRunes
	{
		get
		{
			if (Instance.runesUnlocked[0])
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Checks active runes, not merely purchased ones.
	/// </summary>
	public static bool HasRune(int runeId)
	{
		return Instance.activeRunes.Contains(runeId);
	}

	/// <summary>
	/// Halves size, then draws the icon centred in the upper square with the label below at full
	/// width. Size 100 gives a 50×50 icon at x 25 and a label at y 50, 100 wide. The alignment is
	/// set on the shared GUI skin and left as is.
	/// </summary>
	public void RenderReward(Reward r, float size)
	{
		// Render reward item.
		size /= 2;
		Rect rect = new Rect(size / 2, 0, size, size);
		Rect textRect = new Rect(0, size, size * 2, size);

		GUI.skin.label.alignment = TextAnchor.MiddleCenter;

		switch (r.type)
		{
			case CRYSTAL:
				Gfx.RenderCrystal(rect.x, rect.y, size, 0);
				GUI.Label(textRect, "x " + r.amount);
				break;
			case BIG_CRYSTAL:
				Gfx.RenderCrystal(rect.x, rect.y, size, 1);
				GUI.Label(textRect, "x " + r.amount);
				break;
			case GIANT_CRYSTAL:
				Gfx.RenderCrystal(rect.x, rect.y, size, 2);
				GUI.Label(textRect, "x " + r.amount);
				break;
			case XP:
				Gfx.DrawButton(rect, "XP");
				GUI.Label(textRect, "x " + r.amount);
				break;
			case GOLD:
				Gfx.DrawButton(rect, "Coin");
				GUI.Label(textRect, "x " + r.amount);
				break;
			case RUNE:
				Gfx.DrawRune(rect, r.amount);
				// Here amount is a rune index, as converted in GetWinRewards.
				GUI.Label(textRect, runeNames[r.amount]);
				break;
			case DIAMOND:
				Gfx.RenderDiamond(rect.x, rect.y, size);
				GUI.Label(textRect, "x " + r.amount);
				break;
		}
	}

	/// <summary>
	/// Every id is tested independently, so exactly one branch runs for a known id. Level ids
	/// overwrite the level directly, h ids halve the XP gap, and d ids add diamonds. Upgrade ids
	/// and "ads" also disable ads. Afterwards it vibrates, saves, resets the shop and opens the
	/// base page. Player purchases select that player and show the info popup, except h ids.
	/// </summary>
	public void HandlePurchase(string id)
	{
		int selectedPlayer = -1;
		bool upgrade = false;

		if (id == "rfive1")
		{
			playerLevels[1] = 4;
			selectedPlayer = 1;
		}
		if (id == "rfive2")
		{
			playerLevels[2] = 4;
			selectedPlayer = 2;
		}
		if (id == "rfive3")
		{
			playerLevels[3] = 4;
			selectedPlayer = 3;
		}
		if (id == "rfive4")
		{
			playerLevels[4] = 4;
			selectedPlayer = 4;
		}
		if (id == "rfive5")
		{
			playerLevels[5] = 4;
			selectedPlayer = 5;
		}
		if (id == "rfive6")
		{
			playerLevels[6] = 4;
			selectedPlayer = 6;
		}
		if (id == "f1")
		{
			playerLevels[1] = 1;
			selectedPlayer = 1;
		}
		if (id == "f2")
		{
			playerLevels[2] = 1;
			selectedPlayer = 2;
		}
		if (id == "f3")
		{
			playerLevels[3] = 1;
			selectedPlayer = 3;
		}
		if (id == "f4")
		{
			playerLevels[4] = 1;
			selectedPlayer = 4;
		}
		if (id == "f5")
		{
			playerLevels[5] = 1;
			selectedPlayer = 5;
		}
		if (id == "f6")
		{
			playerLevels[6] = 1;
			selectedPlayer = 6;
		}
		if (id == "r3")
		{
			playerLevels[3] = 1;
			selectedPlayer = 3;
			upgrade = true;
		}
		if (id == "r4")
		{
			playerLevels[4] = 1;
			selectedPlayer = 4;
			upgrade = true;
		}
		if (id == "r5")
		{
			playerLevels[5] = 1;
			selectedPlayer = 5;
			upgrade = true;
		}
		if (id == "r6")
		{
			playerLevels[6] = 1;
			selectedPlayer = 6;
			upgrade = true;
		}
		if (id == "all")
		{
			upgrade = true;
			// Raises players 0 to 5 to at least level 1.
			for (int i = 0; i < 6; i++)
			{
				if (playerLevels[i] < 1)
				{
					playerLevels[i] = 1;
				}
			}
		}
		if (id == "cx")
		{
			unlockedGiantCrystals = true;
			upgrade = true;
		}
		if (id == "ads" || upgrade)
		{
			noAds = true;
			AdRunner.ClearAds();
			PlayerPrefs.SetInt("NoAds", 1);
		}
		if (id == "d1")
		{
			diamonds += 15;
		}
		if (id == "d2")
		{
			diamonds += 40;
		}
		if (id == "d3")
		{
			diamonds += 200;
		}
		if (id == "d4")
		{
			diamonds += 500;
		}
		if (id == "d5")
		{
			diamonds += 1000;
		}
		if (id == "h0")
		{
			HalveCrystals(0);
			selectedPlayer = 0;
		}
		if (id == "h1")
		{
			HalveCrystals(1);
			selectedPlayer = 1;
		}
		if (id == "h2")
		{
			HalveCrystals(2);
			selectedPlayer = 2;
		}
		if (id == "h3")
		{
			HalveCrystals(3);
			selectedPlayer = 3;
		}
		if (id == "h4")
		{
			HalveCrystals(4);
			selectedPlayer = 4;
		}
		if (id == "h5")
		{
			HalveCrystals(5);
			selectedPlayer = 5;
		}
		if (id == "h6")
		{
			HalveCrystals(6);
			selectedPlayer = 6;
		}

		Handheld.Vibrate();

		Save();
		Shop.Reset();
		if (selectedPlayer != -1)
		{
			GameSetup.selectedPlayer = selectedPlayer;
			GameSetup.viewedPage = GameSetup.BASE;
			if (!id.StartsWith("h"))
			{
				GameSetup.infoPopup = true;
			}
		}
		else
		{
			GameSetup.viewedPage = GameSetup.BASE;
		}
	}

	/// <summary>
	/// Mutable: GetWinRewards rewrites type and amount in place after drawing.
	/// </summary>
	public class Reward
	{
		public bool opened = false;
		public int type;
		public int amount;

		public static Reward Create(int t, int a)
		{
			Reward r = new Reward();
			r.type = t;
			r.amount = a;
			r.opened = false;

			return r;
		}
	}
}
