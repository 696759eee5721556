/*
 * Builds and draws the game's help screen. The screen is a fixed list of sections, each a header
 * or a paragraph, and a paragraph may be led by a unit, button, crystal or diamond icon. The list
 * is built once, when Info is first used. RenderInfo walks the list top to bottom, passing each
 * section the y where the previous one ended. It returns the total height drawn, so the caller
 * learns how tall the content is.
 */
using UnityEngine;
using System.Collections.Generic;

class Section {	
	/// <summary>
	/// Icon kinds stored in iconType. A Section made with new and no factory keeps iconType 0,
	/// which is UNIT.
	/// </summary>
	static int UNIT = 0;
	static int BUTTON = 1;
	static int TEXT = 2;
	static int HEADER = 3;
	static int CRYSTAL = 4;
	static int DIAMOND = 5;
	
	int iconType;
	/// <summary>
	/// Icon name passed to Gfx for UNIT and BUTTON sections. The other kinds ignore it.
	/// </summary>
	string iconImage;
	string text;
	
	/// <summary>
	/// Empty. The static factories below fill in the private fields.
	/// </summary>
	public Section() {
	}
	
	/// <summary>
	/// Draws the section at height y within width w and returns the y just below it. x becomes the
	/// icon column width plus a 4-pixel gap: 36 for units, 52 for the 48-pixel icons, 0 otherwise.
	/// The text gets the width that remains.
	/// </summary>
	public float Render(float y, float w) {
		
		float x = 0;
		
		if (iconType == UNIT) {
			x = 32;
			Gfx.DrawUnit(new Rect(0, y, x, x), iconImage);
			x += 4;
		}
		
		if (iconType == BUTTON) {
			x = 48;
			Gfx.DrawButton(new Rect(0, y, x, x), iconImage);
			x += 4;
		}
		
		if (iconType == CRYSTAL) {
			x = 48;
			Gfx.RenderCrystal(0, y, x, 1);
			x += 4;
		}
		
		if (iconType == DIAMOND) {
			x = 48;
			Gfx.RenderDiamond(0, y, x);
			x += 4;
		}
		
		float width = w - x;
		
		if (iconType == HEADER) {
			y += 10;
			// This changes the shared skin's label alignment, and the change lasts after this
			// call. The other branch sets it back to upper-left. A header moves y down 35: 10 of
			// padding plus a 25-high label.
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(x, y, width, 25), text, GUI.skin.customStyles[0]);
			y += 25;
		} else {
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
			
			float estimatedCharacterWidth = 8;
			float estimatedLineVerticalHeight = 18;
			
			// The height is estimated, not measured, at 8 px per character and 18 px per line. A
			// 100-character paragraph in a 400-wide column needs ceil(800 / 400) = 2 lines, which
			// is 36 px.
			float height = Mathf.Ceil(text.Length *estimatedCharacterWidth / width) * estimatedLineVerticalHeight;
			
			// Never shorter than the icon column. A one-line text beside a 48-pixel button still
			// takes 52 px, so the next section clears the icon.
			if (height < x) {
				height = x;
			}
			
			GUI.Label(new Rect(x, y, width, height), text);
			y += height;	
		}
		
		return y;
	}
	
	/// <summary>
	/// Each factory sets iconType and text, plus the icon name where an icon is drawn.
	/// </summary>
	public static Section Header(string text) {
		Section s = new Section();
		s.iconType = HEADER;
		s.text = text;
		return s;
	}
	
	public static Section Unit(string icon, string text) {
		Section s = new Section();
		s.iconType = UNIT;
		s.iconImage = icon;
		s.text = text;
		return s;
	}
	
	public static Section Button(string icon, string text) {
		Section s = new Section();
		s.iconType = BUTTON;
		s.iconImage = icon;
		s.text = text;
		return s;
	}
	
	/// <summary>
	/// A TEXT section draws no icon, so its text uses the full width w.
	/// </summary>
	public static Section Text(string text) {
		Section s = new Section();
		s.iconType = TEXT;
		s.text = text;
		return s;
	}
	
	public static Section Crystal(string text) {
		Section s = new Section();
		s.iconType = CRYSTAL;
		s.text = text;
		return s;
	}
	
	public static Section Diamond(string text) {
		Section s = new Section();
		s.iconType = DIAMOND;
		s.text = text;
		return s;
	}
	
}


public class Info {
	
	public Info() {
	}
	
	/// <summary>
	/// Filled once by the static initializer. The same sections are reused on every render.
	/// </summary>
	private static List<Section> infoSections = BuildSections();
	
	/// <summary>
	/// The order here is the display order. Each header starts a group, and the entries after it
	/// belong to that group. The first argument of Button and Unit is the icon name.
	/// </summary>
	private static List<Section> BuildSections() {
		
		List<Section> infoSections = new List<Section>();
		
		infoSections.Add(Section.Header("Objective"));
		infoSections.Add(Section.Text("Your army has 50 turns to conquer the most castles on the map while competing against up to 6 other armies. Each army will move in order of the number of castles they control, staring with the smallest."));
		infoSections.Add(Section.Button("Chest", "Each captured castle will provide crystals and Xp for the army that can be used to improve your army in the next battle."));
		
		infoSections.Add(Section.Header("Unit Movement"));
		infoSections.Add(Section.Unit("Stabber", "To capture castles you will need to move your soldiers into them."));
		infoSections.Add(Section.Button("MoveOut", "Outside of your castles, just double tap to select a location to move to. Soldiers move at double speed over roads and are heavily slowed down by forests and rivers."));
		infoSections.Add(Section.Text("Your units can only be moved when near your capital's tower or another soldier with leadership."));
		infoSections.Add(Section.Text("Similar units can be merged increasing their stack size. This increases the unit's base power and makes them tougher to destroy."));
		
		infoSections.Add(Section.Header("Castles"));
		infoSections.Add(Section.Text("Castles are the source of new units and gold. Clicking on a castle will allow you to upgrade it and change what unit is is training."));
		infoSections.Add(Section.Button("Tower", "The tower upgrade gives a large gold bonus and exerts a wide area of influence that your soldiers can act within."));
		infoSections.Add(Section.Button("Walls", "The walls upgrade gives +1 defence to units in the castle and unlocks other buildings for construction."));
		infoSections.Add(Section.Button("Barracks", "The barracks upgrade provides access to more powerful units and allows you to place units within to speed up production."));
		infoSections.Add(Section.Button("Court", "The courtyard upgrade provides additional gold each turn."));
		infoSections.Add(Section.Button("Coin", "Each turn castles generate gold income based on their buildings, this gold is used to maintain your soldiers, promote leaders and upgrade buildings."));
		
		infoSections.Add(Section.Header("Leadership"));
		infoSections.Add(Section.Text("Soldiers can be promoted with leadership within your castles. Leadership allows the solder to extend your area of influence as well as provide a power boost to nearby soldiers. Finally leaders can be place within your tower to give a power boost to all soldiers within your tower's range."));
		
		infoSections.Add(Section.Header("Combat"));
		infoSections.Add(Section.Text("In combat damage is dealt to both participants at the same time. Any damage taken is cleared at the start of each new turn."));
		
		infoSections.Add(Section.Header("Victory Rewards"));
		infoSections.Add(Section.Button("XP", "Gaining Xp allows your armies to level up; which in turn earns you diamonds and unlocks new soldiers to use in battle."));
		infoSections.Add(Section.Button("Coin", "Earning coins causes your army to start each battle with additional gold."));
		infoSections.Add(Section.Crystal("Crystals can be used in place of Xp to level up your armies. They are also used to train some of the stronger soldiers in battles."));
		infoSections.Add(Section.Diamond("Diamonds are used to activate special bonuses before battles, unlock powerful runes and the most powerful soldiers need them."));
		infoSections.Add(Section.Text("Runes can also be found which provide additional abilities to your army."));
		
		infoSections.Add(Section.Header("Special Abilities"));
		infoSections.Add(Section.Text("Some units have additional abilities on top of their normal attack values."));
		infoSections.Add(Section.Unit("Cleric", "Aura units provide a perminant power boost to adjacent units or units within the same castle."));
		infoSections.Add(Section.Unit("Bezerker", "BattleRage units gain base power each time they lost a soldier from their stack."));
		infoSections.Add(Section.Unit("Troll", "Beast units include any unit that cannot be promoted into a leader."));
		infoSections.Add(Section.Unit("Pyrosmith", "Blast units deal damage to all defenders in a castle at once."));
		infoSections.Add(Section.Unit("Paladin", "Commander units are created with a large leadership bonus for free making them great leaders."));
		infoSections.Add(Section.Unit("Vampire", "Control units steal enemy stacks that they defeat, turning the final unit to your own side."));
		infoSections.Add(Section.Unit("Wraith", "Drain units gain one stack size when they defeat an enemy stack."));
		infoSections.Add(Section.Unit("Skel Dragon", "Eternal units are reborn within a friendly castle producing the same unit when they are defeated."));
		infoSections.Add(Section.Unit("Hydra", "Feast units gain an additional turn when they attack an enemy meaning they can quickly lay waste to a whole army alone."));
		infoSections.Add(Section.Unit("Griffon", "Flying units can move over rivers and forests at full speed and so are great for ambushes."));
		infoSections.Add(Section.Unit("Ent", "ForestMaster units use up no movement when traveling through forests allowing large areas to be held easily."));
		infoSections.Add(Section.Unit("Assassin", "Poison units halve an enemy's power until they can return to a friendly castle."));
		infoSections.Add(Section.Unit("Ranged", "Ranged units do not recieve retaliation damage in combat against non-ranged units."));
		infoSections.Add(Section.Unit("Axe Dwarf", "Resolute units can recieve a maxmimum leadership bonus of twice their base power."));
		infoSections.Add(Section.Unit("War Golem", "SelfLed units can operate outside of your leadership influence area."));
		infoSections.Add(Section.Unit("Siege", "Siege units destroy buildings in a castle they attack."));
		infoSections.Add(Section.Unit("Totem", "Totem units give a perminant boost to adjacenet units that doubles the leadership bonus they recieve."));
		infoSections.Add(Section.Unit("Battle Lord", "War Lord units gain a free promotion when defeating an enemy stack in the field."));
		infoSections.Add(Section.Unit("Giant Spider", "Web units drasticly lower the movement of units they fight until the target unit returns to a castle."));
		
		return infoSections;
	}
	
	/// <summary>
	/// offsety is where the first section starts, and each Render result is fed into the next call.
	/// Subtracting offsety gives the height of all the sections, whatever the starting point.
	/// </summary>
	public static float RenderInfo(float offsety, float w){
		float y = offsety;
		
		foreach(Section s in infoSections) {
			y = s.Render(y, w);
		}
		
		return y - offsety;
	}

}
