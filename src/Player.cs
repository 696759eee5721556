/*
 * Holds one side's gold, castles, units and leadership, and runs that side's turn when the AI
 * controls it. Save writes the castles and units as counts and list indexes, and Load reads them
 * back in the same order; SetupEmpire then rebuilds the production roster from race tiers, unlock
 * levels and difficulty. RefreshOnDay recomputes totalPower and settles income and upkeep before
 * refreshing each castle and unit, and RefreshOnTurn clears the AI idle counter. CanDoAction
 * decides whether something at a position may act, and DoAction then spends one lead from a
 * warlord, the chief or the capitol. RunAI is called repeatedly and moves at most one unit per
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player {
  /// <summary>
  /// Income and upkeep change this once per day after the first, promotions spend it, and it is
  /// clamped to zero when upkeep would make it negative.
  /// </summary>
  public int gold = 0;
  /// <summary>
  /// The chief adds a second, smaller leadership bonus in GetLeadershipBonus. It is replaced
  /// whenever another unit is promoted from a leadership equal to or above its own.
  /// </summary>
  public Unit chiefWarlord = null;
  /// <summary>
  /// Units whose leadership counts toward bonuses, upkeep and DoAction. The list is filled by
  /// PromoteUnit and MakeLeader and is not written by Save.
  /// </summary>
  public List<Unit> warlords = new List<Unit>();
  /// <summary>
  /// Only one castle at a time holds a tower as capitol, because PromoteCity sets the previous
  /// capitol's Tower back to 0 before it moves.
  /// </summary>
  private Castle capitol = null;
  public List<Castle> castles = new List<Castle>();
  public List<Unit> units = new List<Unit>();
  public string name;
  public int playerId;
  public bool aiControlled;
  public bool barbarian;
  /// <summary>
  /// Names of the unit types this side can build; UnitsForLevel and GetEquivalent read it, and
  /// SetupEmpire replaces it.
  /// </summary>
  public string[] productionUnits;
  /// <summary>
  /// A rough strength score, rebuilt only in RefreshOnDay.
  /// </summary>
  public int totalPower;
  /// <summary>
  /// Counts RunAI calls that did nothing since the last RefreshOnTurn; RunAI reports the turn as
  /// finished once it exceeds 10.
  /// </summary>
  private int aiDelay;
  /// <summary>
  /// Used only for barbarians and by Load, which overwrites the id and the other saved fields
  /// afterwards.
  /// </summary>
  private Player() { name = "Barbarians"; playerId = -1; aiControlled = true; productionUnits = new string[]{ "Axer" }; }
  public Player( Castle capitol, string playerName ) {
    aiControlled = true;
    name = playerName;

    this.capitol = capitol;
    capitol.side = this;
    castles.Add( capitol );

    // Adding the upgrade cost first lets PromoteCity's gold check pass for a towerless start, and
    // the balance is then set to 1000 whatever the promotion left behind.
    if ( capitol.Tower == 0 ) {
      gold += capitol.UpgradeCost;
      PromoteCity( capitol );
    }
    gold = 1000;
    productionUnits = new string[]{ "Stabber" };
  }
  /// <summary>
  /// Race ids. They index playerNames, descriptions, playerUnits and colors, and they serve as
  /// playerId and as the value SpecialPower returns.
  /// </summary>
  public static int KNIGHT = 0, FOREST = 1, MOUNTAIN = 2, RETURNED = 3, DARK = 4, FROSTED = 5, TRIBAL = 6;
  public static string[] playerNames = new string[] { "Knights of Light", "Forest Dwellers", "Mountain Folk",
    "Vengful Returned", "Children of the Dark", "Frosted Ones", "Tribal Raiders" };
  public static string[] descriptions = new string[] {
    "Leadership: Promotions are a flat cost for all soldiers allowing the easy creation of powerful generals to lead the troops.\nA well led army is key to a successful knight's campaign.",
    "Forestry: Elves starting their turn in a forest will get a strength boost, allowing for improved defence of their lands.\nAn army for every occasion, utilise the diverse elven forces while striking at weak points.",
    "Construction: Walls can be upgraded to level 4 and the cost of all city upgrades is halved.\nDwarves are loyal and can receive inceased leadership bonuses. Use this along with supporting clerics and Battle Lords to destroy the enemy.",
    "Restless Dead: On defeating an enemy stack in the field, a new warrior will rise to join your armies.\nUndead units require no upkeep, so build your forces and slowly advance across the map turning all to the eternal undeath.",
    "Ambush: A bonus when attacking in the field.\nCostly soldiers, but with the element of surprise any army can be defeated.",
    "Land Form: A bonus when attacking enemy cities.\nPowerful monsters and beasts crush all in their path.",
    "Pillage: A gold infusion when capturing enemy cities.\nMassed armies with amplified leadership near their totems." };
  /// <summary>
  /// Indexed as [race][tier][unit]. Tier 0 holds three basic units and tiers 1 to 5 hold one unit
  /// each, and SetupEmpire adds tiers by unlock level or difficulty.
  /// </summary>
  public static string[][][] playerUnits = new string[][][] {
    new string[][]{ new string[] { "Stabber", "Ranged", "Knight" }, new string[] {"Rider"}, new string[] {"Griffon"}, new string[] {"Griffon Rider"}, new string[] {"Crusader"}, new string[] {"Paladin"} },
    new string[][]{ new string[] { "Elf Ranger", "Elf Slicer", "Unicorn" }, new string[] {"Elf Rider"}, new string[] {"Ent"}, new string[] {"Elf Sorceror"}, new string[] {"Elf Cavalry"}, new string[] {"Green Dragon"} },
    new string[][]{ new string[] { "Axe Dwarf", "Warrior", "Cleric" }, new string[] {"Troll"}, new string[] {"Bezerker"}, new string[] {"Gunner"}, new string[] {"War Golem"}, new string[] {"Battle Lord"} },
    new string[][]{ new string[] { "Skel Stabber", "Skel Ranged", "Ghost" }, new string[] {"Skel Rider"}, new string[] {"Vampire"}, new string[] {"Tomb Knight"}, new string[] {"Wraith"}, new string[] {"Skel Dragon"} },
    new string[][]{ new string[] { "Dark Hunter", "Fell Bat", "Giant Spider" }, new string[] {"Spider Rider"}, new string[] {"Hydra"}, new string[] {"Assassin"}, new string[] {"Wyvern"}, new string[] {"Dragon Rider"} },
    new string[][]{ new string[] { "Stabber", "Giant Spider", "Ice Bear" }, new string[] {"Troll"}, new string[] {"Giant"}, new string[] {"Bear Rider"}, new string[] {"Thunder Bird"}, new string[] {"Ice Troll"} },
    new string[][]{ new string[] { "Axer", "Howler", "Howler Rider" }, new string[] {"Blood Knight"}, new string[] {"Hydra"}, new string[] {"Dire Howler"}, new string[] {"Totem"}, new string[] {"Pyrosmith"} }
  };
  /// <summary>
  /// Indexed by playerId; PlayerColor falls back to white for barbarians and out-of-range ids.
  /// </summary>
  public static Color[] colors = new Color[] {
    new Color(0.5f, 0.5f, 1.0f), new Color(0.5f, 1.0f, 0.5f), new Color(1.0f, 1.0f, 0.25f), new Color(0.8f, 0.8f, 0.8f),
    new Color(1.0f, 0.25f, 1.0f), new Color(0.25f, 1.0f, 1.0f), new Color(1.0f, 0.5f, 0.5f)
  };
  // Properties
  public static string SpecialPowerName(int id) {
    // Any id outside the seven race constants, such as the -1 from SpecialPower, yields an empty
    // string.
    if (id == KNIGHT) return "Battle Command";
    if (id == FOREST) return "Living Forest";
    if (id == MOUNTAIN) return "Iron Strength";
    if (id == RETURNED) return "Restless Bones";
    if (id == DARK) return "Hidden Blade";
    if (id == FROSTED) return "Raging Winds";
    if (id == TRIBAL) return "Burning Pillage";
    return string.Empty;
  }
  public static string SpecialPowerDesc(int id) {
    if (id == KNIGHT) return "Leadership upgrades are not affected by a soldier's power.";
    if (id == FOREST) return "Soldiers starting a turn within forests gain additional power.";
    if (id == MOUNTAIN) return "City upgrades are cheaper and can reach level 4 walls.";
    if (id == RETURNED) return "Defeated enemies rise as undead to fight immediately.";
    if (id == DARK) return "Additional power when attacking units in the open.";
    if (id == FROSTED) return "Additional power when beasts attack enemy cities.";
    if (id == TRIBAL) return "Gold is gained when capturing a city.";
    return string.Empty;
  }
  public int SpecialPower {
    // Humans get their race's power only when Game.power is set, and the AI only from difficulty
    // 2. Otherwise -1 is returned, which matches none of the race constants, so no power check
    // succeeds.
    get { if ( (!aiControlled && Game.power) || (aiControlled && Game.difficultySetting >= 2) ) return playerId; return -1; }
  }
  public static string RaceUnit(int id) {
    if (id == KNIGHT) return "Knight";
    if (id == FOREST) return "Elf Sorceror";
    if (id == MOUNTAIN) return "Battle Lord";
    if (id == RETURNED) return "Vampire";
    if (id == DARK) return "Assassin";
    if (id == FROSTED) return "Ice Troll";
    if (id == TRIBAL) return "Howler Rider";
    return "Stabber";
  }
  public Color PlayerColor {
    get { if (playerId < 0 || playerId >= colors.Length) return Color.white; return colors[playerId]; }
  }
  // Saves
  public SaveData Save( SaveData data ) {
    // The field order here must match Load exactly. Barbarians are written as id -1 so that Load
    // can recognise them.
    if (barbarian) data.Put(-1);
    else data.Put( playerId );
    data.Put( gold ); 
    if (chiefWarlord != null) {
      // IndexOf gives -1 when the chief is not in units, which Load reads as no chief.
      data.Put( units.IndexOf( chiefWarlord ) ); }
    else
      data.Put(-1);

    if (capitol != null) {
      data.Put( castles.IndexOf( capitol ) ); }
    else
      data.Put( -1 );

    // The counts come before the records because Load needs them to know how many castle and unit
    // records to read.
    data.Put( castles.Count ); data.Put( units.Count );

    foreach( Castle castle in castles )
      castle.Save(data);

    foreach (Unit unit in units)
      unit.Save(data);
    data.Put( aiControlled );
    return data;
  }
  /// <summary>
  /// Reads the same sequence Save writes. It keeps the barbarian name from the private constructor
  /// when the id is negative, and it registers that player as Game.barbarian.
  /// </summary>
  public static Player Load( SaveData data, int versionNumber ) {
    Player player = new Player();
    player.playerId = data.LoadInt;
    if (player.playerId < 0) {
      player.barbarian = true;
      Game.barbarian = player;
    }
    player.gold = data.LoadInt;
    int chief = data.LoadInt;
    int capitol = data.LoadInt;
    int castles = data.LoadInt;
    int units = data.LoadInt;
    if (player.playerId >= 0)
      player.name = Player.playerNames[ player.playerId ];

    for (int i = 0; i < castles; i++ ) {
      Castle c = Castle.Load( data, player, versionNumber );
      player.castles.Add(c);
      // The capitol is matched by its saved index into castles, so -1 leaves it null.
      if (i == capitol)
        player.capitol = c;
    }
    for ( int i = 0; i < units; i++ ) {
      Unit u = Unit.Load( data, player, versionNumber );
      // The warlords list is not saved; it is rebuilt from every loaded unit whose Leadership is
      // above zero. A Hero or Commander was already added when it was created.
      if (u.Leadership > 0)
        player.MakeLeader(u);
      if ( i == chief ) {
        player.chiefWarlord = u;
        // Assigning the value back to itself runs the Leadership setter again without changing the
        // value.
        u.Leadership = u.Leadership; // To reset leadership icons
      }
    }
    foreach (Unit u in player.units) {
      u.UpdateGraphics(); }
    // aiControlled is read last but before SetupEmpire, because SetupEmpire picks different unit
    // tiers for AI and human sides.
    player.aiControlled = data.LoadBool;
    player.SetupEmpire();
    return player;
  }
  // Handling
  public Castle GetCapitol { get { return capitol; } }
  public void ZoomToCapitol() {
    if ( capitol != null && !aiControlled )
      Camera.main.transform.position = new Vector3( capitol.position.x*16 + 16, capitol.position.y*16 + 16, Camera.main.transform.position.z ); }
  public List<string> UnitsForLevel( int level ) {
    List<string> unlocked = new List<string>();
    foreach( string s in productionUnits ) {
      UnitData unit = UnitData.Of( s );
      // Keeps only units whose rank does not exceed the given level. For example, at level 2 a
      // rank 3 unit is left out.
      if (unit.rank <= level )
        unlocked.Add(s);
    }
    // Siege is offered only to human players above level 1 who own the SIEGE rune, and it is not
    // checked against productionUnits.
    if ( !aiControlled && level > 1 && Unlockables.HasRune(Unlockables.SIEGE) )
      unlocked.Add("Siege");
    return unlocked;
  }
  public bool CanProduce { get { return gold > 0; } }
  public void RefreshOnDay() {
    totalPower = 0;
    foreach( Castle castle in castles )
      totalPower += castle.Level*100;
    foreach ( Unit unit in units )
      totalPower += unit.BasePower + unit.Leadership;
    totalPower += gold/10;
    // No income or upkeep is settled on day 1.
    if (Game.currentDay > 1) {
      gold += TotalIncome;
      gold -= TotalUpkeep;
      if (gold < 0) {
        gold = 0;
      }
    }
    foreach( Castle castle in castles ) {
      castle.RefreshOnDay();
      // Sets gotXp on a human player's capitol each day; this runs after castle.RefreshOnDay, so
      // that call cannot undo it.
      if ( castle == capitol && !aiControlled )
        castle.gotXp = true;
    }
    foreach ( Unit unit in units )
      unit.RefreshOnDay();
  }
  public void RefreshOnTurn() {
    // Resetting here gives the AI a fresh allowance of idle RunAI calls each turn.
    aiDelay = 0;
    foreach( Unit unit in units )
      unit.RefreshOnTurn();
    foreach ( Castle castle in castles )
      castle.RefreshOnTurn();
  }
  public UnitData GetEquivalent( string style ) {
    // "Unique" units have no counterpart, so they never match. For any other style the first
    // production unit with that style is returned, in productionUnits order.
    if ( style == "Unique" )
      return null;
    foreach( string s in productionUnits ) {
      if ( UnitData.Of( s ).style == style )
        return UnitData.Of( s );
    }
    return null;
  }

  public static Player CreateBarbarians() {
    Player player = new Player();
    player.barbarian = true;
    return player;
  }
  // Manager
  public void AddUnit( Unit unit ) {
    units.Add(unit);
  }
  public void AddCastle( Castle castle ) {
    // The castle is first removed from its previous owner, which also clears that owner's capitol
    // if this castle was it.
    if ( castle.side != null )
      castle.side.RemoveCastle( castle );
    castle.side = this;
    castles.Add(castle);
    // A captured castle loses its tower completely and one level each of barracks, walls and
    // courtyard, with none of them going below zero.
    if ( castle.Tower > 0 )
      castle.Tower = 0;
    if ( castle.Barracks > 0 )
      castle.Barracks--;
    if (castle.Walls > 0)
      castle.Walls--;
    if (castle.Courtyard > 0)
      castle.Courtyard--;
    castle.ConvertProduction();
    // Human players choose production themselves, so only the AI picks a unit here.
    if ( aiControlled )
      SetCastleProduction( castle );
  }
  private void RemoveCastle( Castle castle ) {
    castles.Remove( castle );
    if ( capitol == castle )
      capitol = null;
  }
  public void SetupEmpire() {
    // With id -1 the production list from the constructor, Axer for barbarians, is kept unchanged.
    if (playerId == -1)
      name = "Barbarians";
    else {
      name = playerNames[playerId];
      List<string> units = new List<string>();
      foreach( string s in playerUnits[playerId][0] )
        units.Add(s);
      // Humans get tier 0 and then each tier k for which their unlock level is above k, so level 3
      // gives tiers 0 to 2.
      if (!aiControlled) {
        if (Unlockables.Instance.playerLevels[playerId] > 1)
          foreach( string s in playerUnits[playerId][1] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 2)
          foreach( string s in playerUnits[playerId][2] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 3)
          foreach( string s in playerUnits[playerId][3] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 4)
          foreach( string s in playerUnits[playerId][4] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 5)
          foreach( string s in playerUnits[playerId][5] )
            units.Add(s);
      }
      else {
        // The AI always gets tiers 0 and 1, and it gets tier k when the unlock level is above k or
        // the difficulty is at least k-1. For example, difficulty 2 with unlock level 1 gives
        // tiers 0 to 3.
        foreach( string s in playerUnits[playerId][1] )
          units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 2 || Game.difficultySetting >= 1 )
          foreach( string s in playerUnits[playerId][2] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 3 || Game.difficultySetting >= 2 )
          foreach( string s in playerUnits[playerId][3] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 4 || Game.difficultySetting >= 3 )
          foreach( string s in playerUnits[playerId][4] )
            units.Add(s);
        if (Unlockables.Instance.playerLevels[playerId] > 5 || Game.difficultySetting >= 4 )
          foreach( string s in playerUnits[playerId][5] )
            units.Add(s);
      }
      productionUnits = units.ToArray();
    }
  }
  // AI
  public int TotalCities { get { return castles.Count; } }
  public int TotalLeadership {
    get {
      int leadership = 0;
      // The capitol's tower level counts as leadership in addition to the leadership of every
      // warlord.
      if (capitol != null)
        leadership += capitol.Tower;
      foreach( Unit unit in warlords )
        leadership += unit.Leadership;
      return leadership;
    }
  }
  public int TotalUpkeep {
    get {
      int upkeep = 0;
      foreach (Unit unit in units)
        upkeep += unit.data.upkeepCost * unit.stack;
      foreach( Unit unit in warlords )
        upkeep += 90 + unit.Leadership*unit.Leadership*10 - unit.Leadership*9;
      return upkeep;
    }
  }
  public int TotalIncome {
    get {
      int income = 0;
      foreach( Castle castle in castles )
        income += castle.Income;
      return income;
    }
  }
  /// <summary>
  /// The unit stationed in the capitol's tower reaches as far as CapitolRange, and every other
  /// warlord reaches 5 tiles.
  /// </summary>
  public int LeadershipRange( Unit warlord ) { 
    if ( capitol != null && warlord == capitol.TowerUnit )
      return CapitolRange;
    return 5; 
  }
  public int GetLeadershipBonus( Pos pos ) {
    int leadership = 0;
    int chief = 0;
    // Only the single best warlord counts, not a sum. Within 5 tiles it gives its full leadership,
    // and between 5 tiles and its LeadershipRange it gives half, rounded down.
    foreach( Unit l in warlords ) {
      if (l.range(pos) <= 5) {
        if (leadership < l.Leadership )
          leadership = l.Leadership;
      }
      else if ( l.range(pos) <= LeadershipRange( l ) ) {
        if (leadership < l.Leadership/2 )
          leadership = l.Leadership/2;
      }
    }
    // The chief adds half its leadership within 5 tiles and a quarter within its wider range, on
    // top of the best warlord. A chief at leadership 4 and range 3 that is also the best warlord
    // gives 4+2=6.
    if ( chiefWarlord != null ) {
      if ( chiefWarlord.range(pos) <= 5 )
        chief = chiefWarlord.Leadership/2;
      else if ( chiefWarlord.range(pos) <= LeadershipRange(chiefWarlord) )
        chief = chiefWarlord.Leadership/4;
    }
    return leadership+chief;
  }
  /// <summary>
  /// Spends one lead for an action at the position. The nearest non-chief warlord in range with
  /// leads left pays first, then the chief, then the capitol. If none of them can pay, the action
  /// still passes CanDoAction but nothing is spent.
  /// </summary>
  public void DoAction( Pos pos ) {
    if ( !CanDoAction( pos ) )
      return;
    Unit best = null;
    foreach( Unit l in warlords ) {
      if ( l != chiefWarlord && l.range(pos) <= LeadershipRange( l ) && l.leads > 0 ) {
        // Keeps the nearer of the two warlords, so the closest eligible one is charged.
        if (best == null || best.range(pos) > l.position.range(pos) )
          best = l;
      }
    }
    if ( best != null ) {
      best.leads--;
      return; }

    if ( chiefWarlord != null && chiefWarlord.leads > 0 && chiefWarlord.range(pos) <= LeadershipRange( chiefWarlord ) ) {
      chiefWarlord.leads--;
      return; }

    if ( capitol != null && capitol.leads > 0 && capitol.position.rangeToCastle(pos) <= CapitolRange )
      capitol.leads--;
  }
  private int CapitolRange {
    get {
      if (capitol == null) return 0;
      // Example: Tower 2 gives 12; the LOOKOUT rune adds 4+2=6, and a tower unit with leadership 3
      // adds 3*2=6, so the range is 24.
      int range = capitol.Tower*2 + 8;
      if (Unlockables.HasRune(Unlockables.LOOKOUT))
        range += 4 + capitol.Tower;
      if ( capitol.TowerUnit != null )
         range += capitol.TowerUnit.Leadership*capitol.Tower;
      return range;
    }
  }
  public bool CanDoAction( Pos pos ) {
    // Checks are ordered from cheapest to broadest: own SelfLed units and any castle tile always
    // qualify, then capitol reach with leads left, then any leadership bonus.
    if ( Game.Tile( pos ) != null && Game.Tile( pos ).unit != null && Game.Tile( pos ).unit.side == this && Game.Tile( pos ).unit.data.ability == "SelfLed" ) return true;
    if ( Game.Tile( pos ) != null && Game.Tile( pos ).castle != null ) return true;
    if ( capitol != null && capitol.position.rangeToCastle(pos) <= CapitolRange && capitol.leads > 0 ) return true;
    // The leadership bonus does not check whether the leader still has leads.
    if ( GetLeadershipBonus(pos) > 0 ) return true;
    // AI on the highest difficulty setting may act anywhere.
    if ( aiControlled && Game.difficultySetting >= 4 ) return true;
    return false;
  }
  public void RemoveUnit( Unit unit ) {
    units.Remove( unit );
    // Units are also dropped from warlords and the chief slot, so they add no leadership or upkeep
    // after removal.
    if ( warlords.Contains(unit) ) warlords.Remove( unit );
    if ( chiefWarlord == unit ) chiefWarlord = null;
  }
  // Leadership
  private int PromoteCost( Unit unit ) {
    // Example: power 3 at leadership 1 costs 2*250*3=1500; the first rank instead costs a flat
    // 500*3=1500.
    int cost = (unit.Leadership+1)*250*unit.data.power;
    if (unit.Leadership == 0) // Extra cost for getting a rank in the first place
      cost = 500 * unit.data.power;
    // Multiplying by 2 and dividing by power removes power from the cost, so a Knight side pays
    // 1000 for the first two ranks and 1500 for the third.
    if ( SpecialPower == KNIGHT )
      cost = (cost*2)/unit.data.power; // Unaffected by entity power
    if ( !aiControlled && Unlockables.HasRune(Unlockables.LEADERSHIP) )
      cost = cost/2;
    return cost;
  }
  public bool CanPromote( Unit unit ) {
    if ( !unit.data.promotable )
      return false;
    int cost = PromoteCost( unit );
    // Leadership is capped at the unit's data power. A power 2 unit stops at leadership 2.
    if ( unit.Leadership >= unit.data.power )
      return false;
    if ( gold < cost )
      return false;
    return true;
  }
  public void MakeLeader( Unit unit ) {
    if ( !warlords.Contains(unit) )
      warlords.Add(unit);
  }
  public void PromoteUnit( Unit unit ) {
    if ( !CanPromote( unit ) )
      return;
    int cost = PromoteCost( unit );
    gold = gold - cost;
    // The first rank puts the unit into warlords; later ranks only raise its leadership.
    if ( unit.Leadership == 0) {
      warlords.Add( unit );
    }
    // Compared before the increment, so a unit equal to the chief also takes over, and the old
    // chief's icon is reset.
    if ( chiefWarlord == null || unit.Leadership >= chiefWarlord.Leadership ) {
      Unit oldChief = chiefWarlord;
      chiefWarlord = unit;
      if ( oldChief != null )
        oldChief.ResetLeadershipIcon();
    }
    unit.Leadership++;
    // Each promotion also grants one more lead for DoAction to spend.
    unit.leads++;
  }
  public void PromoteCity( Castle castle ) {
    // Only checks that the gold is there, and deducts none of it.
    if ( gold < castle.UpgradeCost )
      return;
    if ( capitol != null )
      capitol.Tower = 0;
    capitol = castle;
    capitol.Tower = 1;
  }
  // AI Actions
  public void SortUnitsForAi() {
    units.Sort( UnitSorter );
  }
  private int UnitSorter( Unit a, Unit b ) {
    // Lower leadership comes first, so troops act before their leaders. Among equal leadership,
    // stronger units come first, and the name breaks ties so the order stays stable.
    if (a.Leadership > b.Leadership ) return 1;
    if (a.Leadership < b.Leadership ) return -1;
    if (a.BasePower > b.BasePower ) return -1;
    if (a.BasePower < b.BasePower ) return 1;
    return a.data.name.CompareTo(b.data.name);
  }
  private int CityAttackStrength( Tile tile ) {
    // Counts an own unit only if it can currently act there.
    if ( tile.unit != null && tile.unit.side == this && CanDoAction( tile.position ) )
      return tile.unit.EffectiveAttackPower;
    return 0;
  }
  /// <summary>
  /// Returns true when the AI should end its turn, which happens after more than ten calls in this
  /// turn found nothing to do.
  /// </summary>
  public bool RunAI( Map map ) {
    SortUnitsForAi();
    bool didSomething = false;
    Pos groupUp = null;
    List<Castle> immediatePriorityAttacks = new List<Castle>();
    // An enemy castle is a priority when the attack power of acting own units on the eight tiles
    // bordering its 2x2 block is greater than the defender's power.
    foreach( Castle castle in map.castles ) {
      if ( castle.side != this ) {
        int attackPower = 0;
        if ( castle.Defender != null )
          attackPower = castle.Defender.EffectivePower;
        attackPower -= CityAttackStrength( map.At( castle.position.x-1, castle.position.y ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x-1, castle.position.y+1 ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x+2, castle.position.y ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x+2, castle.position.y+1 ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x, castle.position.y-1 ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x+1, castle.position.y-1 ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x, castle.position.y+2 ) );
        attackPower -= CityAttackStrength( map.At( castle.position.x+1, castle.position.y+2 ) );
        if ( attackPower < 0 )
          immediatePriorityAttacks.Add(castle);
      }
    }

    for ( int i = 0; i < units.Count; i++ ) {
      Unit unit = units[i];
      int powerToBeat = 0;
      // The first acting unit found outside any leadership becomes the rally point that leaders
      // steer toward.
      if ( unit.CanAct && !CanDoAction( unit.position ) && groupUp == null )
        groupUp = unit.position;
      if ( unit.CanAct && CanDoAction( unit.position ) ) {
        // Deal with city production swapping if the unit can do so.
        Tile station = Game.Tile( unit.position );
        if ( station.castle != null ) {
          if ( unit.Leadership > 0 && station.castle.BarracksUnit == null && station.castle.Barracks > 0 )
            station.castle.SwapBarracks();
          else if( unit.data == station.castle.CurrentProduction && station.castle.BarracksUnit == null && station.castle.Barracks > 0 )
            station.castle.SwapBarracks();
          else if( unit.Leadership == 0 && unit.data != station.castle.CurrentProduction && station.castle.BarracksUnit == unit && station.castle.HasSpace )
            station.castle.SwapBarracks();
          // Promotes only while some unit is outside leadership, so the new leader serves a need.
          if ( CanPromote( unit ) && groupUp != null )
            PromoteUnit( unit );
          // From day 6 a castle with fewer than two defenders keeps the unit, and from day 10
          // castles with a tower want three.
          if ( Game.currentDay >= 6 && station.castle.DefenderCount < 2 )
            continue;
          if ( Game.currentDay >= 10 ) {
            if ( unit.Leadership == 0 && station.castle.TowerUnit == null && station.castle.Tower > 0 )
              station.castle.SwapTower();
            if ( station.castle.DefenderCount < 3 && station.castle.Tower > 0 )
              continue;
          }
          if ( unit.EffectivePower < powerToBeat && unit.stack < 4 && station.castle.CurrentProduction == unit.data )
            continue;
          if ( station.castle.BarracksUnit == unit )
            continue;
          if ( station.castle.TowerUnit == unit )
            continue;
        }
        Castle goTowards = null;
        int bestDistance = 0;
        foreach( Castle castle in map.castles ) {
          if ( castle.side != this ) {
            // Example: range 20 with defence bonus 2 scores 100-20-10=70, doubled to 140 when the
            // castle lies within leadership.
            int distance = 100 - unit.position.range( castle.position ) - castle.CityDefenceBonus*5;
            if ( CanDoAction( castle.position ) )
              distance *= 2;
            if (goTowards == null || bestDistance < distance) {
              bestDistance = distance;
              goTowards = castle;
            }
          }
        }
        if ( goTowards == null )
          continue;
        if ( !CanDoAction( goTowards.position ) )
          groupUp = goTowards.position;
        if ( goTowards.Defender != null && goTowards.Defender.EffectivePower > powerToBeat )
          powerToBeat = goTowards.Defender.EffectivePower;
        int bestScore = 0;
        Tile bestDestination = null;
        List<Tile> destinations = map.GetDestinations( unit );
        if ( destinations.Count > 0 ) {
          foreach (Tile tile in destinations ) {
            // The random 0-9 breaks ties between otherwise equal tiles.
            int score = 1000 + Random.Range(0,10);
            if (capitol != null)
              score += tile.position.range( capitol.position )/2;
            if ( tile.unit != null && tile.unit.side == this && tile.unit.stack < 4 ) {
              if ( unit.stack > 1 || unit.Leadership == 0 ) {
                if ( unit.EffectivePower < powerToBeat )
                  score += 10;
              }
            }
            if ( tile.unit != null && tile.unit.side != this && tile.unit.EffectivePower < unit.EffectivePower ) {
              score += 75;
            }
            else if ( tile.unit != null && tile.unit.side != this && tile.unit.EffectivePower <= unit.EffectivePower+1 && unit.stack >= 2 ) {
              score += 25;
            }
            else if ( tile.unit != null && tile.unit.side != this && tile.unit.EffectivePower <= unit.EffectivePower+3 && unit.stack >= 3 ) {
              score += 25;
            }
            else if ( tile.unit != null && tile.unit.side != this && tile.unit.EffectivePower <= unit.EffectivePower+5 && unit.stack >= 4 ) {
              score += 25;
            }

            // Raises the bar for merging in later tiles, since merging only scores when the unit
            // is weaker than powerToBeat.
            if ( tile.unit != null && tile.unit.side != this && tile.unit.EffectivePower > powerToBeat ) {
              powerToBeat = tile.unit.EffectivePower;
            }
            if ( tile.castle != null && tile.castle.side == this && tile.castle.DefenderCount == 0 && Game.currentDay > 5 )
              score += 200;
            if ( tile.castle != null && tile.castle.side != this && tile.castle.Defender != null && tile.castle.Defender.EffectivePower < unit.EffectiveAttackPower )
              score += 150;
            if ( tile.castle != null && tile.castle.side != this && unit.data.siege ) {
              score += 150;
            }
            if ( goTowards != null ) {
              int distanceToCastle = goTowards.position.rangeToCastle( tile.position );
              score -= distanceToCastle;
            }
            if ( groupUp != null && unit.Leadership > 0 ) {
              // Leaders are pulled toward the rally point, losing 3 points per tile of distance.
              score -= groupUp.range(tile.position)*3;
            }
            if ( tile.castle != null && immediatePriorityAttacks.Contains( tile.castle ) ) {
              // A priority castle adds 1000, which outweighs every other bonus in the score.
              score += 1000;
            }
            if (tile.IsForest && SpecialPower == FOREST)
              score += 25;
            if ( score > bestScore ) {
              bestScore = score;
              bestDestination = tile;
            }
          }
          if ( bestDestination != null ) {
            unit.DoAction( bestDestination, destinations );
            unit.DidAction();
            didSomething = true;
            if (groupUp != null && unit.Leadership > 0 && groupUp.range( unit.position) <= 5 )
              groupUp = null;
            // Leaves the unit loop after a single move, so each RunAI call acts with at most one
            // unit.
            break;
          }
        }
      }
    }

    if ( !didSomething ) { // Special actions for AI units that couldn't be used before
      for ( int i = 0; i < castles.Count; i++ ) {
        Castle castle = castles[i];
        if ( gold >= castle.UpgradeCost ) {
          // Each affordable city gets one random upgrade to courtyard, walls or barracks, and the
          // capitol also gains a tower level. Each setter takes the UpgradeCost itself.
          int upgrade = Random.Range(0, 3);
          // Without a capitol, the first affordable castle becomes one.
          if ( capitol == null )
            PromoteCity( castle );
          if ( castle == capitol )
            castle.Tower++;
          if ( upgrade == 0 )
            castle.Courtyard++;
          if ( upgrade == 1 )
            castle.Walls++;
          if ( upgrade == 2 )
            castle.Barracks++;
          // Production is re-chosen because the new upgrade levels can change what the castle can
          // build.
          SetCastleProduction( castle );
        }
        if ( castle.Defender != null && CanPromote( castle.Defender ) ) {
          PromoteUnit( castle.Defender );
          didSomething = true;
          // One promotion counts as the call's action, so the remaining castles wait for the next
          // call.
          break;
        }
      }
    }

    if (!didSomething)
      aiDelay++;
    // aiDelay never drops within a turn, so idle calls add up across the turn.
    return aiDelay > 10;
  }
  public void SetCastleProduction( Castle c ) {
    List<UnitData> units = c.ProductionSelection;
    int best = 0;
    for ( int i = 0; i < units.Count; i++ ) {
      // Prefers a unit whose rank matches the barracks level while the current pick is below it.
      // Each entry then has a 5 in 10 chance to take over, but only if the castle has no tower or
      // the unit is promotable, so later entries often win.
      if (units[i].rank == c.Barracks && units[best].rank < c.Barracks)
        best = i;
      if ( Random.Range(0,10) < 5 ) {
        if ( c.Tower == 0 || units[i].promotable )
          best = i;
      }
    }
    // An empty selection leaves production unchanged.
    if (units.Count > 0)
      c.SetProduction( units[best] );
  }

  public void EternalDragon( string eternalUnit ) {
    Castle leastProgress = null;
    foreach( Castle castle in castles ) {
      // Looks for the castle building the named unit that has the least progress, so that it gains
      // a whole BuildCost at once.
      if (castle.CurrentProduction.name == eternalUnit ) {
        if (leastProgress == null || leastProgress.productionProgress > castle.productionProgress)
          leastProgress = castle;
      }
    }
    if (leastProgress != null)
      leastProgress.productionProgress += leastProgress.BuildCost;
  }
}
