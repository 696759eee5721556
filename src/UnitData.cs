/*
 * Holds the stat table for every soldier type, keyed by display name and built on the first
 * lookup. Each entry is made by a private constructor that hands out sequential ids. Chained
 * setters then fill in flags, ability, style and tier cost, and the key is copied into name at the
 * end. Both Of lookups return the Stabber entry for an unknown name or id.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitData {
	/// <summary>
	/// Null until the first Of call runs LoadData. Nothing in this class clears it afterwards.
	/// </summary>
	private static Dictionary<string, UnitData> data = null;
	public int rank;
	/// <summary>
	/// Tier cost: 0 by default, 1 after Advanced, 2 after Epic.
	/// </summary>
	public int cost;
	/// <summary>
	/// Sequential id in construction order, so Stabber is 0, Ranged is 1, Rider is 2 and so on down
	/// the LoadData list.
	/// </summary>
	public int unitId;
	public int speed;
	public int power;
	public int productionCost ;
	public int upkeepCost;
	
	/// <summary>
	/// A beast is any type that cannot be promoted to leader.
	/// </summary>
	public bool IsBeast {
		get {
			return !promotable;
		}
	}
	
	public bool flies;
	public bool ranged;
	public bool promotable;
	public bool siege;
	public bool titan;
	public string name;
	public string ability;
	public string style;
	
	/// <summary>
	/// Shared counter that is never reset. Ids match the LoadData order because LoadData runs only
	/// while data is null.
	/// </summary>
	private static int unitIds = 0;
	
	/// <summary>
	/// The arguments are rank, speed, power, production cost and upkeep. Rider, for example, is
	/// rank 1, speed 8, power 4, production 20, upkeep 20. Flags start false and are turned on by
	/// the chained setters.
	/// </summary>
	private UnitData(int rank, int speed, int power, int prodCost, int upkeep) {
		this.unitId = unitIds;
		unitIds++;
		this.rank = rank;
		this.speed = speed;
		this.power = power;
		this.productionCost = prodCost;
		this.upkeepCost = upkeep;
		this.flies = false;
		this.ranged = false;
		this.promotable = false;
		this.siege = false;
	}
	
	/// <summary>
	/// Linear scan over all entries, because the dictionary is keyed by name. An id with no match
	/// falls back to Stabber.
	/// </summary>
	public static UnitData Of(int id) {
		if (data == null) {
			LoadData();
		}
		foreach(UnitData unit in data.Values) {
			if (unit.unitId == id) {
				return unit;
			}
		}
		return data["Stabber"];
	}
	
	public static UnitData Of(string id) {
		if (data == null) {
			LoadData();
		}
		
		// An unknown name returns Stabber instead of throwing.
		if (!data.ContainsKey(id)) {
			return data["Stabber"];
		}
		
		return data[id];
	}
	
	private static void LoadData() {
		data = new Dictionary<string, UnitData>();
		
		// Every Add needs a distinct key, because a repeated key makes Dictionary.Add throw and
		// stops the loading.
		data.Add("Stabber", new UnitData(0, 4, 2, 6, 5).Leader().Style("Stabber"));
		data.Add("Ranged", new UnitData(1, 4, 3, 16, 10).Leader().Ranged().Style("Ranged"));
		data.Add("Rider", new UnitData(1, 8, 4, 20, 20).Leader().Style("Rider"));
		data.Add("Knight", new UnitData(2, 4, 5, 20, 20).Leader().Style("Knight"));	
		data.Add("Griffon", new UnitData(3, 12, 7, 40, 100).Flying());
		data.Add("Griffon Rider", new UnitData(3, 12, 8, 45, 100).Flying().Leader().Advanced().Style("Unique"));
		data.Add("Crusader", new UnitData(2, 8, 5, 20, 30).Leader().Advanced().Style("Cavalry"));
		data.Add("Paladin", new UnitData(2, 4, 9, 50, 20).Leader().Epic().Ability("Commander").Titan().Style("Unique"));
		
		data.Add("Elf Ranger", new UnitData(0, 5, 2, 8, 15).Leader().Ranged().Style("Ranged"));
		data.Add("Elf Slicer", new UnitData(1, 5, 3, 12, 10).Leader().Style("Stabber"));
		data.Add("Elf Rider", new UnitData(1, 10, 4, 25, 20).Leader().Style("Rider"));
		data.Add("Unicorn", new UnitData(2, 16, 5, 20, 30));
		data.Add("Ent", new UnitData(3,  3, 10, 50, 50).Titan().Ability("ForestMaster").Advanced().Style("Unique"));
		
		data.Add("Elf Sorceror", new UnitData(2, 5, 7, 35, 75).Leader().Ranged().Advanced().Style("Captain"));
		data.Add("Elf Cavalry", new UnitData(2, 16, 6, 30, 35).Leader().Advanced().Style("Cavalry"));
		data.Add("Green Dragon", new UnitData(3, 10, 10, 70, 250).Flying().Ranged().Epic().Style("Unique"));
		
		// Dwarven units
		data.Add("Axe Dwarf", new UnitData(0, 3, 2, 7, 5).Leader().Style("Stabber").Ability("Resolute"));
		data.Add("Troll", new UnitData(1, 4, 6, 22, 50));
		data.Add("Cleric", new UnitData(2, 3, 4, 22, 15).Advanced().Leader().Ability("Aura").Style("Unique"));
		data.Add("Bezerker", new UnitData(3, 3, 4, 18, 15).Epic().Leader().Ability("BattleRage").Style("Unique"));
		data.Add("Gunner", new UnitData(1, 3, 4, 20, 5).Leader().Ranged().Style("Ranged").Advanced());
		data.Add("War Golem", new UnitData(3, 4, 9, 40, 50).Titan().Advanced().Ability("SelfLed").Style("Unique"));
		data.Add("Battle Lord", new UnitData(2, 3, 5, 50, 75).Leader().Epic().Ability("War Lord").Style("Unique"));
		
		// Dark Elf units
		data.Add("Dark Hunter", new UnitData(0, 4, 3, 12, 10).Leader().Style("Stabber"));
		data.Add("Fell Bat", new UnitData(1, 6, 1, 4, 1).Flying());
		data.Add("Giant Spider", new UnitData(1, 6, 4, 18, 10).Ability("Web"));
		data.Add("Spider Rider", new UnitData(2, 6, 5, 25, 25).Leader().Style("Rider"));
		
		data.Add("Hydra", new UnitData(3, 4, 8, 35, 100).Advanced().Ability("Feast"));
		data.Add("Assassin", new UnitData(2, 4, 4, 30, 10).Leader().Advanced().Ranged().Ability("Poison").Style("Ranged"));
		data.Add("Wyvern", new UnitData(3, 10, 9, 50, 50).Flying().Advanced().Ability("Poison"));
		data.Add("Dragon Rider", new UnitData(3, 10, 12, 90, 250).Leader().Flying().Ranged().Epic().Style("Unique"));
		
		// Undead
		data.Add("Skel Stabber", new UnitData(0, 4, 1, 2, 0).Leader().Style("Stabber"));
		data.Add("Skel Ranged", new UnitData(1, 4, 2, 8, 0).Leader().Ranged().Style("Ranged"));
		data.Add("Skel Rider", new UnitData(1, 8, 3, 16, 0).Leader().Style("Rider"));
		data.Add("Ghost", new UnitData(2, 6, 4, 18, 0).Flying());
		data.Add("Vampire", new UnitData(3, 6, 6, 40, 50).Flying().Leader().Epic().Ability("Control").Style("Unique"));
		data.Add("Tomb Knight", new UnitData(2, 3, 5, 20, 0).Leader().Advanced().Style("Knight"));
		data.Add("Wraith", new UnitData(2, 8, 6, 30, 0).Advanced().Ability("Drain"));
		data.Add("Skel Dragon", new UnitData(3, 9, 9, 65, 250).Flying().Epic().Ability("Eternal").Style("Unique"));
		
		// Ice elves
		data.Add("Ice Bear", new UnitData(1, 6, 5, 22, 10));
		data.Add("Giant", new UnitData(3, 4, 9, 40, 150).Advanced());
		data.Add("Bear Rider", new UnitData(2, 6, 6, 26, 10).Leader().Advanced().Style("Cavalry"));
		data.Add("Thunder Bird", new UnitData(3, 14, 9, 35, 100).Flying().Titan().Advanced());
		data.Add("Ice Troll", new UnitData(1, 4, 9, 45, 50).Ranged().Epic().Style("Unique"));	
		
		// Savage
		data.Add("Axer", new UnitData(0, 4, 2, 6, 5).Leader().Style("Stabber"));
		data.Add("Howler", new UnitData(1, 8, 2, 8, 5));
		data.Add("Howler Rider", new UnitData(2, 8, 3, 16, 15).Leader().Style("Rider"));
		data.Add("Blood Knight", new UnitData(2, 4, 4, 14, 5).Leader().Style("Knight").Advanced());
		data.Add("Dire Howler", new UnitData(2, 10, 4, 20, 5).Advanced());
		data.Add("Totem", new UnitData(2, 4, 5, 40, 5).Leader().Ability("Totem").Advanced().Style("Unique"));
		data.Add("Pyrosmith", new UnitData(2, 5, 6, 30, 25).Leader().Ranged().Epic().Titan().Style("Unique").Ability("Blast"));		
		
		// Other
		data.Add("Hero", new UnitData(0, 4, 5, 50, 0).Ability("Hero"));
		data.Add("Siege", new UnitData(1, 3, 5, 50, 100).Siege().Ranged());
		data.Add("Warrior", new UnitData(1, 3, 3, 14, 5).Leader().Style("Knight").Ability("Resolute"));
		
		// Fill in names
		foreach(string i in data.Keys) {
			data[i].name = i;
		}
	}
	
	/// <summary>
	/// Chained setters. Each one sets a field on this instance and returns the instance, so calls
	/// can be strung after the constructor.
	/// </summary>
	UnitData Flying() {
		this.flies = true;
		return this;
	}
	
	UnitData Ranged() {
		this.ranged = true;
		return this;
	}
	
	UnitData Leader() {
		this.promotable = true;
		return this;
	}
	
	UnitData Siege() {
		this.siege = true;
		return this;
	}
	
	UnitData Titan() {
		this.titan = true;
		return this;
	}
	
	/// <summary>
	/// Advanced and Epic both write cost, so if a chain uses both, the later call wins.
	/// </summary>
	UnitData Advanced () {
		this.cost = 1;
		return this;
	}
	UnitData Epic () {
		this.cost = 2;
		return this;
	}
	UnitData Ability(string ability) {
		this.ability = ability;
		return this;
	}
	UnitData Style(string style) {
		this.style = style;
		return this;
	}
}
