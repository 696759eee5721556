/*
 * Builds a list of Item entries, each with a name, a move value, a power value, a leadership value
 * and an ability string taken from one of the class's string fields. The 24 entries come in eight
 * groups of three: one with a nonzero move value, followed by two with move 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The constructor takes name, move, power, leadership and ability in that order, matching the
/// arguments in SetupItems.
/// </summary>
class Item {
	public Item( string name, int move, int power, int leadership, string ability ) {
	
	}
}

public class HeroBuilder : MonoBehaviour {

	/// <summary>
	/// NONE has no initializer, so entries built with it receive null as their ability.
	/// </summary>
	string NONE;
	string AURA = string.Empty;
	string RANGED = string.Empty;
	string FORESTWALK = string.Empty;
	string GOLDBOOST = string.Empty;
	string DRAIN = string.Empty;
	string TWOHEALTH = string.Empty;
	string SELFLED = string.Empty;
	string POISON = string.Empty;
	string RANGEDBLAST = string.Empty;
	string INSPIRING = string.Empty;
	string TOTEM = string.Empty;
	string RAGE = string.Empty;

	/// <summary>
	/// Every entry reads its ability from a field at call time, so SetupItems sees any value
	/// assigned to these fields before it runs.
	/// </summary>
	void SetupItems() {
		List<Item> items = new List<Item>();
		items.Add( new Item("Knight", 4, 1, 2, NONE ) );
		items.Add( new Item("Great Sword", 0, 2, 0, NONE ) );
		items.Add( new Item("Plate Armour", 0, 2, 0, NONE ) );
		items.Add( new Item("Paladin", 4, 1, 2, AURA ) );
		items.Add( new Item("Holy Sword", 0, 2, 1, NONE ) );
		items.Add( new Item("Holy Armour", 0, 2, 1, NONE ) );
		items.Add( new Item("Elf Lord", 5, 2, 2, NONE ) );
		items.Add( new Item("Frost Bow", 0, 1, 0, RANGED ) );
		items.Add( new Item("Forest Garment", 0, 1, 0, FORESTWALK ) );
		items.Add( new Item("Mountain King", 3, 2, 2, NONE ) );
		items.Add( new Item("War Hammer", 0, 3, 0, NONE ) );
		items.Add( new Item("Golden Armour", 0, 1, 0, GOLDBOOST ) );
		items.Add( new Item("Death Lord", 4, 2, 1, NONE ) );
		items.Add( new Item("War Sythe", 0, 1, 0, DRAIN ) );
		items.Add( new Item("Lich Form", 0, 1, 1, TWOHEALTH ) );
		items.Add( new Item("Blade Master", 4, 3, 0, SELFLED ) );
		items.Add( new Item("Venom Spear", 0, 1, 0, POISON ) );
		items.Add( new Item("Blood Cloak", 0, 1, 0, RAGE ) );
		items.Add( new Item("Frosted One", 4, 2, 1, NONE ) );
		items.Add( new Item("Storm Stave", 0, 0, 0, RANGEDBLAST ) );
		items.Add( new Item("Ancient Lord", 0, 1, 2, NONE ) );
		items.Add( new Item("War Leader", 4, 2, 1, INSPIRING ) );
		items.Add( new Item("Blood Axe", 0, 1, 1, NONE ) );
		items.Add( new Item("War Banner", 0, 1, 1, TOTEM ) );
	}
}
