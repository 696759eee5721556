/*
 * Models one stack of soldiers on the map: its save format, movement, combat, bonus flags and
 * sprites. DoAction is the hub. An empty tile is moved onto, and a castle of the same side is
 * entered if it has space. An enemy castle or unit is attacked after stepping next to it, and a
 * friendly unit is merged into. Combat reads EffectiveAttackPower and EffectivePower, both built
 * on BasePower, and DamageUnit shrinks the stack and calls KillUnit at zero. Every move goes
 * through LeaveMyTile and then MoveToTile, which keep Tile.unit and castle membership in step with
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

public class Unit {
	/// <summary>
	/// Bonus id for the forest boost, which adds 1 to BasePower; it has no initializer here.
	/// </summary>
	public static int FOREST_BOOST;
	/// <summary>
	/// Bonus ids the unit holds; null until GiveBonus, CheckBonuses or Load creates it, so reads go
	/// through HasBonus.
	/// </summary>
	private List<int> bonuses;
	private IRagePixel sprite;
	public GameObject spriteObject;
	private GameObject unitStackShield;
	private GameObject unitLeadershipIcon;
	private static RagePixelSprite baseSprite;
	private static RagePixelSprite baseShieldSprite;
	public UnitData data;
	public Player side;
	public Pos position;
	/// <summary>
	/// Zero means not a leader; set it through Leadership so the side is told when a unit first
	/// becomes a leader.
	/// </summary>
	private int leadership;
	/// <summary>
	/// Reset to leadership on every RefreshOnTurn and copied to the survivor when a leader merges
	/// away.
	/// </summary>
	public int leads;
	/// <summary>
	/// Damage too small to kill a member, carried between hits and cleared by RefreshOnDay.
	/// </summary>
	public int damageTaken;
	/// <summary>
	/// Member count; at zero or below the unit is removed by KillUnit.
	/// </summary>
	public int stack;
	/// <summary>
	/// Set once the unit has used its action; cleared by RefreshOnTurn and by the Feast ability.
	/// </summary>
	private bool acted;
	
	/// <summary>
	/// These ids are stored in bonuses and written into save data, so changing a value changes how
	/// old saves load.
	/// </summary>
	public static int AURA = 1;
	public static int POISONED = 2;
	public static int TOTEM = 3;
	public static int WEBBED = 4;
	public static int RAGE1 = 5;
	public static int RAGE2 = 6;
	public static int RAGE3 = 7;
	public static int RAGE4 = 8;

	/// <summary>
	/// When either end is a castle, the distance is measured against the castle's whole footprint
	/// through rangeToCastle rather than tile to tile.
	/// </summary>
	public int range(Pos pos) {
		if(Game.Tile(position).castle != null) {
			return position.rangeToCastle(pos);
		} else if(Game.Tile(pos).castle != null) {
			return pos.rangeToCastle(position);
		} else {
			return position.range(pos);
		}
	}

	/// <summary>
	/// Writes unitId, stack, leadership, x, y, then the castle placement only on a castle tile,
	/// then the bonus count and ids, then damageTaken. Load reads the same order, so both must
	/// change together. A null bonus list is saved as count 0.
	/// </summary>
	public SaveData Save(SaveData data) {
		data.Put(this.data.unitId);
		
		data.Put(stack);
		data.Put(leadership);
		data.Put(position.x);
		data.Put(position.y);
		if(Game.Tile(position).castle != null) {
			data.Put(Game.Tile(position).castle.UnitPlacement(this));
		}
		
		if(bonuses != null) {
			data.Put(bonuses.Count);
			foreach(int bonus in bonuses) {
				data.Put(bonus);
			}
		} else {
			data.Put(0);
		}
		
		data.Put(damageTaken);
		
		return data;
	}
	
	/// <summary>
	/// Reverses Save. Saves older than version 1 lack damageTaken, and it stays 0.
	/// </summary>
	public static Unit Load(SaveData data, Player player, int versionNumber) {
		UnitData ud = UnitData.Of(data.LoadInt);
		int stack = data.LoadInt;
		int leadership = data.LoadInt;
		int x = data.LoadInt;
		int y = data.LoadInt;
		Pos position = new Pos(x, y);
		Unit unit = Unit.CreateUnit(ud, player, stack, position);
		// The saved value replaces the leadership CreateUnit gave Commander or Hero units; the
		// field bypasses the setter, so the icon is redrawn by hand next.
		unit.leadership = leadership;
		unit.ResetLeadershipIcon();
		if(Game.Tile(unit.position).castle != null) {
			Castle c = Game.Tile(unit.position).castle;
			int placement = data.LoadInt;
			// Placement 1 is the barracks and 2 is the tower; the placement value is read only
			// when the unit stands on a castle tile, matching Save.
			if(placement == 1) {
				c.BarracksUnit = unit;
			}
			if(placement == 2) {
				c.TowerUnit = unit;
			}
			// Placement 3 and up is the courtyard slot, so the courtyard comes back in the saved
			// order and the same unit defends.
			if(placement >= 3) {
				c.EnterCastle(unit, placement - 3);
			}
		} else {
			Game.Tile(unit.position).unit = unit;
		}
		
		// Always a fresh list, so a loaded unit never has null bonuses.
		unit.bonuses = new List<int>();
		int bonusCount = data.LoadInt;
		for(int i=0;i<bonusCount;i++) {
			unit.bonuses.Add(data.LoadInt);
		}
		
		if(versionNumber >= 1) {
			unit.damageTaken = data.LoadInt;
		}
		
		return unit;
	}
	
	public bool HasBonus(int bonusId) {
		if(bonuses == null) {
			return false;
		}
		return bonuses.Contains(bonusId);
	}

	public bool CanAct {
		get {
			return !acted;
		}
	}
	
	/// <summary>
	/// True when destination is empty and target holds a unit, or when destination is occupied and
	/// target is empty; DoFlankingAction splits on the same test.
	/// </summary>
	public bool CanFlankTo(Tile destination, Tile target) {
		if(destination.Empty) {
			if(target.unit == null) {
				return false;
			}
		} else {
			if(!target.Empty) {
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// The empty tile is taken first by a checked DoAction, which spends the action; the second
	/// call passes checkAction false, so it runs even though acted is now true.
	/// </summary>
	public void DoFlankingAction(Tile destination, Tile target, List<Tile> destinations) {
		if(destination.Empty) {
			DoAction(destination, destinations);
			DoAction(target, false, destinations);
		} else {
			DoAction(target, destinations);
			DoAction(destination, false, destinations);
		}
	}
	
	public void DidAction() {
		acted = true;
	}
	
	public void DoAction(Tile destination, List<Tile> destinations) {
		DoAction(destination, true, destinations);
	}
	
	/// <summary>
	/// With checkAction, nothing happens unless the side allows an action at this position and the
	/// unit has not acted. Branches are tried in order: empty tile, castle, occupied tile.
	/// </summary>
	public void DoAction(Tile destination, bool checkAction, List<Tile> destinations) {
		if(checkAction) {
			if(!side.CanDoAction(position)) {
				return;
			}
			if(acted) {
				return;
			}
		}
		
		if(destination.Empty) {
			side.DoAction(position);
			acted = true;
			LeaveMyTile();
			MoveToTile(destination);
			UpdateGraphics();
		} else if(destination.IsCastle) {
			// A full friendly castle is a no-op that spends no action.
			if(destination.castle.side == side) {
				if(destination.castle.HasSpace) {
					if(checkAction) {
						side.DoAction(position);
					}
					acted = true;
					LeaveMyTile();
					MoveToTile(destination);
					UpdateGraphics();
				}
			} else {
				// An enemy castle is first approached; with no reachable adjacent tile the call
				// returns without spending an action.
				if(!MoveAdjacentToCastle(destination.castle.position, destinations)) {
					return;
				}
				
				if(checkAction) {
					side.DoAction(position);
				}
				acted = true;
				
				if(destination.castle.Defender != null) {
					destination.castle.underSiege = true;
					
					Unit defender = destination.castle.Defender;

					// Each siege attack lowers the walls by one, never below 0.
					if(data.siege) {
						if(destination.castle.Walls > 0) {
							destination.castle.Walls--;
						}
					}
					
					// Both powers are read before any damage, so the attacker still strikes with
					// its full ap even if the retaliation below kills it.
					int ap = EffectiveAttackPower;
					int di = defender.EffectivePower;
					if(side.SpecialPower == Player.FROSTED && data.IsBeast) {
						ap++;
					}
					if(!side.aiControlled && Unlockables.HasRune(Unlockables.CITYBREAK)) {
						ap++;
					}

					// Melee attackers always take the defender's power as damage; ranged attackers
					// are hit back only by ranged defenders.
					if(!data.ranged || defender.data.ranged) {
						DamageUnit(di);
						
						if(defender.data.ability == "Poison") {
							GiveBonus(POISONED);
						}
						if(defender.data.ability == "Web") {
							GiveBonus(WEBBED);
						}
					}
					
					// Blast damages through the castle's BlastAttack instead of hitting the
					// defender directly.
					if(data.ability == "Blast") {
						destination.castle.BlastAttack(ap);
					} else {
						defender.DamageUnit(ap);
					}
					
					if(data.ability == "Poison") {
						defender.GiveBonus(POISONED);
					}
					if(data.ability == "Web") {
						defender.GiveBonus(WEBBED);
					}
					if(data.ability == "Feast") {
						acted = false;
					}
					if(stack > 0) {
						UpdateGraphics();
					}
					if(destination.unit != null) {
						destination.unit.UpdateGraphics();
					}
				} else {
					// With no defender the castle is captured. TRIBAL sides gain Level times 250
					// gold, so Level 2 gives 500, or 250 for a level 0 barbarian castle.
					if(side.SpecialPower == Player.TRIBAL) {
						if(destination.castle.Level > 0) {
							side.gold += destination.castle.Level * 250;
						} else if(destination.castle.side.barbarian) {
							side.gold += 250;
						}
					}
					
					side.AddCastle(destination.castle);
					LeaveMyTile();
					MoveToTile(destination);
					UpdateGraphics();
				}
			}
		} else if(destination.Occupied) {
			// Choosing the unit's own tile does nothing.
			if(destination.unit == this) {
				return;
			}
			// Measured tile to tile; a farther target is approached first, and if no neighbour is
			// reachable no action is spent.
			if(position.range(destination.position) > 1) {
				if(!MoveAdjacent(destination.position, destinations)) {
					return;
				}
			}
			if(destination.unit.side == side) {
				// The action is spent only if MergeInto actually moved members.
				if(MergeInto(destination.unit)) {
					acted = true;
					if(stack > 0) {
						UpdateGraphics();
					}
					destination.unit.UpdateGraphics();
					if(checkAction) {
						side.DoAction(position);
					}
				}
			} else {
				if(checkAction) {
					side.DoAction(position);
				}
				acted = true;
				// Here the foe is hit before retaliating, unlike the castle fight; di was read
				// first, so the foe still hits back at full power.
				Unit foe = destination.unit;
				int ap = EffectiveAttackPower;
				int di = foe.EffectivePower;
				if(destination.IsOpenGround && side.SpecialPower == Player.DARK) {
					ap++;
				}
				foe.DamageUnit(ap);
				if(!data.ranged || foe.data.ranged) {
					DamageUnit(di);
					
					if(foe.data.ability == "Poison") {
						GiveBonus(POISONED);
					}
					if(foe.data.ability == "Web") {
						GiveBonus(WEBBED);
					}
				}
				
				string newUnit = null;
				if(stack > 0) {
					UpdateGraphics();
				}
				// A null unit means the foe died, since KillUnit cleared the tile. A survivor
				// takes the attacker's Poison or Web.
				if(destination.unit != null) {
					if(data.ability == "Poison") {
						destination.unit.GiveBonus(POISONED);
					}
					if(data.ability == "Web") {
						destination.unit.GiveBonus(WEBBED);
					}
					destination.unit.UpdateGraphics();
				} else {
					// Kill effects are exclusive, checked in order: Drain adds a member up to
					// MaxStack, Control raises a copy of the foe, a RETURNED side raises an undead
					// unit, War Lord gains leadership up to 10.
					if(data.ability == "Drain") {
						if(stack < MaxStack && stack > 0) {
							stack++;
						}
					} else if(data.ability == "Control") {
						newUnit = foe.data.name;
					} else if(side.SpecialPower == Player.RETURNED) {
						// A foe with null style gives "Skel Stabber", style S gives "Skel S",
						// Cavalry gives "Skel Rider" and Knight gives "Tomb Knight".
						newUnit = "Skel Stabber";
						if(foe.data.style != null) {
							newUnit = "Skel " + foe.data.style;
						}
						if(foe.data.style == "Cavalry") {
							newUnit = "Skel Rider";
						}
						if(foe.data.style == "Knight") {
							newUnit = "Tomb Knight";
						}
					} else if(data.ability == "War Lord") {
						if(leadership < 10) {
							leadership++;
						}
						ResetLeadershipIcon();
					}
				}
				
				if(data.ability == "Feast") {
					acted = false;
				}
				// The raised unit has stack 1, belongs to the attacker's side and sits on the
				// foe's tile; the attacker does not move.
				if(newUnit != null) {
					destination.unit = CreateUnit(UnitData.Of(newUnit), side, 1, destination.position);
					destination.unit.UpdateGraphics();
				}
			}
		}
	}
	
	/// <summary>
	/// Checks the eight tiles that touch the sides of the 2x2 block at dest to dest+(1,1), corners
	/// excluded. If the unit already stands on one it returns true without moving. Otherwise it
	/// moves to the nearest empty tile in destinations, with ties keeping the earlier candidate, or
	/// returns false.
	/// </summary>
	private bool MoveAdjacentToCastle(Pos dest, List<Tile> destinations) {
		Pos bestPos = null;
		List<Pos> poss = new List<Pos>();
		poss.Add(new Pos(dest.x-1, dest.y));
		poss.Add(new Pos(dest.x+2, dest.y));
		poss.Add(new Pos(dest.x-1, dest.y+1));
		poss.Add(new Pos(dest.x+2, dest.y+1));
		poss.Add(new Pos(dest.x, dest.y-1));
		poss.Add(new Pos(dest.x, dest.y+2));
		poss.Add(new Pos(dest.x+1, dest.y-1));
		poss.Add(new Pos(dest.x+1, dest.y+2));
		foreach(Pos pos in poss) {
			if(position.range(pos) == 0) {
				return true;
			}
			if(Game.Tile(pos).Empty && destinations.Contains(Game.Tile(pos))) {
				if(bestPos == null || pos.range(position) < bestPos.range(position)) {
					bestPos = pos;
				}
			}
		}
		if(bestPos != null) {
			LeaveMyTile();
			MoveToTile(Game.Tile(bestPos));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same as MoveAdjacentToCastle, using the four orthogonal neighbours of a single tile.
	/// </summary>
	private bool MoveAdjacent(Pos dest, List<Tile> destinations) {
		Pos bestPos = null;
		List<Pos> poss = new List<Pos>();
		poss.Add(new Pos(dest.x-1, dest.y));
		poss.Add(new Pos(dest.x+1, dest.y));
		poss.Add(new Pos(dest.x, dest.y+1));
		poss.Add(new Pos(dest.x, dest.y-1));
		foreach(Pos pos in poss) {
			if(position.range(pos) == 0) {
				return true;
			}
			if(Game.Tile(pos).Empty && destinations.Contains(Game.Tile(pos))) {
				if(bestPos == null || pos.range(position) < bestPos.range(position)) {
					bestPos = pos;
				}
			}
		}
		if(bestPos != null) {
			LeaveMyTile();
			MoveToTile(Game.Tile(bestPos));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Dead stacks are skipped. Units in a castle are placed by the castle, others at 16 pixels per
	/// tile; a unit of a human side that has acted is tinted grey.
	/// </summary>
	public void UpdateGraphics() {
		if(stack <= 0) {
			return;
		}
		Tile t = Game.Tile(position);
		if(t.IsCastle) {
			spriteObject.transform.position = t.castle.UnitPosition(this);
		} else {
			spriteObject.transform.position = new Vector3(position.x*16, position.y*16, 2);
		}
		Color tintColor = Color.white;
		if(acted && !side.aiControlled) {
			tintColor = new Color(0.5f, 0.5f, 0.5f);
		}
		sprite.SetTintColor(tintColor);
		UpdateShield();
	}
	
	/// <summary>
	/// Clears the tile only if it still points at this unit, so a tile reassigned to another unit
	/// is left alone.
	/// </summary>
	private void LeaveMyTile() {
		Tile t = Game.Tile(position);
		if(t.unit == this) {
			t.unit = null;
		}
		if(t.castle != null) {
			t.castle.RemoveUnit(this);
		}
	}
	
	private void MoveToTile(Tile newTile) {
		UnitMover.Create(this, newTile);
		// A unit in a castle stands at the castle's corner, whichever of its tiles it entered by.
		position = newTile.IsCastle ? newTile.castle.position : newTile.position;
		if(newTile.Empty) {
			newTile.unit = this;
		}
		if(newTile.IsCastle) {
			newTile.castle.EnterCastle(this);
		}
	}
	
	/// <summary>
	/// Same arithmetic as MergeInto but without the range check or any change; keep the two in
	/// step. With MaxStack 4, target stack 3 and mover stack 2, one member can move.
	/// </summary>
	public bool CanMerge(Unit unit) {
		if(unit.data != data) {
			return false;
		}
		int spaceAvailable = MaxStack - unit.stack;
		if(spaceAvailable > stack) {
			spaceAvailable = stack;
		}
		// If both are leaders and the whole mover would fit, one member stays behind: target 1 and
		// mover 2 gives 3, capped to 2, then cut to 1.
		if(unit.leadership > 0 && leadership > 0 && spaceAvailable == stack) {
			spaceAvailable = stack - 1;
		}
		if(spaceAvailable == 0) {
			return false;
		}
		return true;
	}
	
	public bool MergeInto(Unit unit) {
		if(unit.data != data) {
			return false;
		}
		int spaceAvailable = MaxStack - unit.stack;
		if(spaceAvailable > stack) {
			spaceAvailable = stack;
		}
		if(unit.leadership > 0 && leadership > 0 && spaceAvailable == stack) {
			spaceAvailable = stack - 1;
		}
		if(spaceAvailable == 0) {
			return false;
		}
		if(position.range(unit.position) > 1) {
			return false;
		}
		stack -= spaceAvailable;
		unit.stack += spaceAvailable;
		// An emptied leader hands its leadership, leads and chief-warlord role to the target
		// before being killed.
		if(stack <= 0) {
			if(leadership > 0) {
				side.warlords.Add(unit);
				if(side.chiefWarlord == this) {
					side.chiefWarlord = unit;
				}
				unit.Leadership = leadership;
				unit.leads = leads;
			}
			KillUnit();
		}
		return true;
	}
	
	/// <summary>
	/// The shared base sprites are loaded into static fields on the first call. The unit registers
	/// with its side, and Commander and Hero get leadership 5 and 2 through the setter, so
	/// MakeLeader runs.
	/// </summary>
	public static Unit CreateUnit(UnitData data, Player side, int stackSize, Pos position) {
		Unit u = new Unit();
		u.data = data;
		u.side = side;
		u.position = position;
		u.leadership = 0;
		u.stack = stackSize;
		u.damageTaken = 0;
		if(baseSprite == null) {
			GameObject bg = (GameObject) Resources.Load("BaseSprite");
			baseSprite = bg.GetComponent<RagePixelSprite>();
			GameObject bg2 = (GameObject) Resources.Load("ShieldSprite");
			baseShieldSprite = bg2.GetComponent<RagePixelSprite>();
		}
		u.spriteObject = new GameObject();
		u.spriteObject.AddComponent<RagePixelSprite>();
		u.spriteObject.GetComponent<RagePixelSprite>().spriteSheet = baseSprite.spriteSheet;
		u.spriteObject.GetComponent<RagePixelSprite>().SetSize(16, 16);
		u.sprite = u.spriteObject.GetComponent<RagePixelSprite>();
		u.sprite.SetSprite(u.data.name);
		u.spriteObject.transform.position = new Vector3(position.x*16, position.y*16, 1);
		u.CreateShield();
		side.AddUnit(u);
		if(data.ability == "Commander") {
			u.Leadership = 5;
		}
		if(data.ability == "Hero") {
			u.Leadership = 2;
		}
		return u;
	}
	
	/// <summary>
	/// Builds the stack shield in the side's colours as a child of the unit sprite. Stabber style
	/// and the Knight and Hero names get a second shield at (10,5), Rider and Cavalry styles at
	/// (12,5); these extras are kept in no field, so UpdateShield never moves them.
	/// </summary>
	private void CreateShield() {
		unitStackShield = new GameObject();
		unitStackShield.AddComponent<RagePixelSprite>();
		unitStackShield.transform.parent = spriteObject.transform;
		unitStackShield.transform.localPosition = new Vector3(0, 0, -0.5f);
		unitStackShield.GetComponent<RagePixelSprite>().spriteSheet = baseShieldSprite.spriteSheet;
		unitStackShield.GetComponent<RagePixelSprite>().SetSprite(side.name);
		unitStackShield.GetComponent<RagePixelSprite>().SetSize(4, 4);
		if(data.style == "Stabber" || data.name == "Knight" || data.name == "Hero") {
			GameObject secondStackShield = new GameObject();
			secondStackShield.AddComponent<RagePixelSprite>();
			secondStackShield.transform.parent = spriteObject.transform;
			secondStackShield.transform.localPosition = new Vector3(10, 5, -0.5f);
			secondStackShield.GetComponent<RagePixelSprite>().spriteSheet = baseShieldSprite.spriteSheet;
			secondStackShield.GetComponent<RagePixelSprite>().SetSprite(side.name);
			secondStackShield.GetComponent<RagePixelSprite>().SetSize(4, 4);
		}
		if(data.style == "Rider" || data.style == "Cavalry") {
			GameObject secondStackShield = new GameObject();
			secondStackShield.AddComponent<RagePixelSprite>();
			secondStackShield.transform.parent = spriteObject.transform;
			secondStackShield.transform.localPosition = new Vector3(12, 5, -0.5f);
			secondStackShield.GetComponent<RagePixelSprite>().spriteSheet = baseShieldSprite.spriteSheet;
			secondStackShield.GetComponent<RagePixelSprite>().SetSprite(side.name);
			secondStackShield.GetComponent<RagePixelSprite>().SetSize(4, 4);
		}
		UpdateShield();
	}
	
	/// <summary>
	/// Single-member units of those five kinds push the stack shield to z 100, the depth KillUnit
	/// also uses for removed sprites. Otherwise it is 4 pixels wide per member, moving down as the
	/// stack grows: stack 3 gives width 12 at y 4.
	/// </summary>
	private void UpdateShield() {
		bool hideShield = true;
		if(data.style == "Stabber" && stack == 1) {
			hideShield = false;
		}
		if(data.name == "Knight" && stack == 1) {
			hideShield = false;
		}
		if(data.name == "Hero" && stack == 1) {
			hideShield = false;
		}
		if(data.style == "Rider" && stack == 1) {
			hideShield = false;
		}
		if(data.style == "Cavalry" && stack == 1) {
			hideShield = false;
		}
		if(!hideShield) {
			unitStackShield.transform.localPosition = new Vector3(0, 16-4*stack, 100f);
		} else {
			unitStackShield.transform.localPosition = new Vector3(0, 16-4*stack, -0.5f);
			unitStackShield.GetComponent<RagePixelSprite>().SetSize(4*stack, 4);
		}
	}
	
	public int Leadership {
		get {
			return leadership;
		}
		set {
			// Only the change from 0 to a positive value registers the unit as a leader.
			if(leadership == 0 && value > 0) {
				side.MakeLeader(this);
			}
			leadership = value;
			ResetLeadershipIcon();
		}
	}
	
	/// <summary>
	/// Does nothing at leadership 0, leaving any existing icon as it was. The frame is leadership -
	/// 1, so leadership 5 uses frame 4; the chief warlord's icon is moved to (8,12) and drawn 4 by
	/// 8.
	/// </summary>
	public void ResetLeadershipIcon() {
		if(leadership <= 0) {
			return;
		}
		if(baseSprite == null) {
			GameObject bg = (GameObject) Resources.Load("BaseSprite");
			baseSprite = bg.GetComponent<RagePixelSprite>();
			GameObject bg2 = (GameObject) Resources.Load("ShieldSprite");
			baseShieldSprite = bg2.GetComponent<RagePixelSprite>();
		}
		if(unitLeadershipIcon == null) {
			unitLeadershipIcon = new GameObject();
			unitLeadershipIcon.AddComponent<RagePixelSprite>();
			unitLeadershipIcon.transform.parent = spriteObject.transform;
			unitLeadershipIcon.transform.localPosition = new Vector3(12, 12, -0.5f);
			unitLeadershipIcon.GetComponent<RagePixelSprite>().spriteSheet = baseShieldSprite.spriteSheet;
			unitLeadershipIcon.GetComponent<RagePixelSprite>().SetSprite("Leadership", leadership-1);
			unitLeadershipIcon.GetComponent<RagePixelSprite>().SetSize(4, 4);
		} else {
			unitLeadershipIcon.GetComponent<RagePixelSprite>().SetSprite("Leadership", leadership-1);
			unitLeadershipIcon.transform.localPosition = new Vector3(12, 12, -0.5f);
			unitLeadershipIcon.GetComponent<RagePixelSprite>().SetSize(4, 4);
		}
		if(this == side.chiefWarlord) {
			unitLeadershipIcon.transform.localPosition = new Vector3(8, 12, -0.5f);
			unitLeadershipIcon.GetComponent<RagePixelSprite>().SetSize(4, 8);
		}
	}
	
	/// <summary>
	/// Duplicates are ignored, so each bonus counts once.
	/// </summary>
	private void GiveBonus(int b) {
		if(bonuses == null) {
			bonuses = new List<int>();
		}
		if(bonuses.Contains(b)) {
			return;
		}
		bonuses.Add(b);
	}
	
	/// <summary>
	/// Grants the forest boost to a FOREST side's unit standing in forest.
	/// </summary>
	private void CheckBonuses() {
		if(bonuses == null) {
			bonuses = new List<int>();
		}
		if(side.SpecialPower == Player.FOREST) {
			if(Game.Tile(position).IsForest) {
				GiveBonus(FOREST_BOOST);
			}
		}
	}
	
	/// <summary>
	/// Clears carried damage each day and re-places castle units.
	/// </summary>
	public void RefreshOnDay() {
		CheckBonuses();
		damageTaken = 0;
		Tile t = Game.Tile(position);
		if(t.castle != null) {
			spriteObject.transform.position = t.castle.UnitPosition(this);
		}
		UpdateGraphics();
	}
	
	public void RefreshOnTurn() {
		// Poison and Web wear off only while the unit is in a castle.
		if(Game.Tile(position).castle != null) {
			if(HasBonus(POISONED)) {
				bonuses.Remove(POISONED);
			}
			if(HasBonus(WEBBED)) {
				bonuses.Remove(WEBBED);
			}
		}
		// The forest boost is dropped here and granted again by CheckBonuses below if the unit is
		// still in forest.
		if(HasBonus(FOREST_BOOST)) {
			bonuses.Remove(FOREST_BOOST);
		}
		
		// Aura and Totem mark every other unit of the side within range 1.
		if(data.ability == "Aura") {
			foreach(Unit adjUnit in side.units) {
				if(adjUnit == this) {
					continue;
				}
				if(adjUnit.position.range(position) <= 1) {
					adjUnit.GiveBonus(AURA);
				}
			}
		}
		
		if(data.ability == "Totem") {
			foreach(Unit adjUnit in side.units) {
				if(adjUnit == this) {
					continue;
				}
				if(adjUnit.position.range(position) <= 1) {
					adjUnit.GiveBonus(TOTEM);
				}
			}
		}
		
		CheckBonuses();
		
		acted = false;
		leads = leadership;
		UpdateGraphics();
	}
	
	/// <summary>
	/// Titan and siege units never stack; human players with the SWARM rune allow 5, all others 4.
	/// </summary>
	public int MaxStack {
		get {
			if(data.titan) {
				return 1;
			}
			if(data.siege) {
				return 1;
			}
			if(!side.aiControlled && Unlockables.HasRune(Unlockables.SWARM)) {
				return 5;
			}
			return 4;
		}
	}
	
	public void IncreaseStack() {
		if(stack < MaxStack) {
			stack++;
		}
	}
	
	/// <summary>
	/// Each extra member adds 1, and rage levels add up, so all four give +4. The WILDCALL beast
	/// case returns before poison, so poison never halves it; otherwise poison halves with integer
	/// division, 7 to 3.
	/// </summary>
	public int BasePower {
		get {
			int s = data.power + stack - 1;
			if(HasBonus(RAGE1)) {
				s++;
			}
			if(HasBonus(RAGE2)) {
				s++;
			}
			if(HasBonus(RAGE3)) {
				s++;
			}
			if(HasBonus(RAGE4)) {
				s++;
			}
			if(HasBonus(FOREST_BOOST)) {
				s++;
			}
			if(!side.aiControlled && Unlockables.HasRune(Unlockables.WILDCALL) && data.IsBeast) {
				return s+1;
			}
			if(HasBonus(POISONED)) {
				s /= 2;
			}
			return s;
		}
	}
	
	/// <summary>
	/// Starts from the full attack total and appends a labelled part per bonus source; leadership
	/// is capped the same way as in EffectiveAttackPower.
	/// </summary>
	public string PowerToString() {
		string r = EffectiveAttackPower.ToString();
		
		int lb = side.GetLeadershipBonus(position);
		
		if(data.ability == "Resolute") {
			if(lb > data.power * 2) {
				lb = data.power * 2;
			}
		} else {
			if(lb > data.power) {
				lb = data.power;
			}
		}
		if(data.ability == "SelfLed") {
			lb = 0;
		}
		if(HasBonus(FOREST_BOOST)) {
			r += " +1(ForestElf)";
		}
		if(HasBonus(TOTEM)) {
			r += " +" + lb + "(Totem)";
		}
		if(HasBonus(AURA)) {
			r += " +1(Aura)";
		}
		if(HasBonus(POISONED)) {
			r += " -1(Poison)";
		}
		if(lb > 0) {
			r += " +" + lb + "(Leadership)";
		}
		if(HasBonus(RAGE4)) {
			r += " +4(Rage)";
		} else if(HasBonus(RAGE3)) {
			r += " +3(Rage)";
		} else if(HasBonus(RAGE2)) {
			r += " +2(Rage)";
		} else if(HasBonus(RAGE1)) {
			r += " +1(Rage)";
		}
		
		Tile t = Game.Tile(position);
		if(t.castle != null) {
			int dBonus = t.castle.CityDefenceBonus;
			if(dBonus > 0) {
				r = r + " Castle: +" + dBonus;
			}
		}
		
		return r;
	}
	
	/// <summary>
	/// The leadership bonus is capped at data.power, or twice that for Resolute, and is 0 for
	/// SelfLed; then Totem doubles it and Aura adds 1. Power 3 with bonus 5 gives 3, then 6, then
	/// 7, added to BasePower.
	/// </summary>
	public int EffectiveAttackPower {
		get {
			int b = side.GetLeadershipBonus(position);
			if(data.ability == "Resolute") {
				if(b > data.power * 2) {
					b = data.power * 2;
				}
			} else {
				if(b > data.power) {
					b = data.power;
				}
			}
			if(data.ability == "SelfLed") {
				b = 0;
			}
			if(HasBonus(TOTEM)) {
				b *= 2;
			}
			if(HasBonus(AURA)) {
				b++;
			}
			Tile t = Game.Tile(position);
			if(t.castle != null && t.castle.side != side) {
				if(data.IsBeast && side.SpecialPower == Player.FROSTED) {
					b++;
				}
			}
			if(t.IsOpenGround && t.unit != null && t.unit.side != side && side.SpecialPower == Player.DARK) {
				b++;
			}
			return BasePower + b;
		}
	}

	/// <summary>
	/// Adds the castle's defence bonus only when the unit is inside a castle of its own side.
	/// </summary>
	public int EffectivePower {
		get {
			int db = 0;
			Tile t = Game.Tile(position);
			if(t.castle != null) {
				if(t.castle.side == side) {
					db = t.castle.CityDefenceBonus;
				}
			}
			if(t.IsOpenGround && t.unit != null && t.unit.side != side && side.SpecialPower == Player.DARK) {
				db--;
			}
			return EffectiveAttackPower + db;
		}
	}

	/// <summary>
	/// Predicts DamageUnit without changing anything: members lost, or -1 when the whole stack
	/// would die. Hit 7 against power 3 gives 1 + 4/2 = 3, and a stack of 3 returns -1.
	/// </summary>
	public int DamageEffect(int effectiveAttackPower) {
		int dead = 0;
		if(effectiveAttackPower < EffectivePower) {
			// A weaker hit adds to damageTaken; when the sum reaches EffectivePower, one member
			// dies. A hit of 2 against power 3 with 2 already taken gives 4, so one dies.
			if(damageTaken + effectiveAttackPower >= EffectivePower && stack > 0) {
				dead = 1;
			}
		} else {
			dead = 1 + (effectiveAttackPower - EffectivePower) / 2;
		}

		if(dead >= stack) {
			return -1;
		}

		return dead;
	}

	public void DamageUnit(int effectiveAttackPower) {
		bool damage = false;
		// A weaker hit can kill at most one member, and the surplus carries over; a hit at least
		// equal to EffectivePower leaves damageTaken unchanged.
		if(effectiveAttackPower < EffectivePower) {
			damageTaken += effectiveAttackPower;
			if(damageTaken >= EffectivePower && stack > 0) {
				damageTaken -= EffectivePower;
				stack--;
				damage = true;
			}
		} else {
			// The stack can drop below zero here; the check below treats any value up to 0 as
			// dead.
			int dead = 1 + (effectiveAttackPower - EffectivePower) / 2;
			stack -= dead;
			damage = true;
		}
		
		if(damage) {
			GameObject dmgObject = new GameObject();
			dmgObject.AddComponent<RagePixelSprite>();
			RagePixelSprite dmgSprite = dmgObject.GetComponent<RagePixelSprite>();
			dmgSprite.spriteSheet = baseSprite.spriteSheet;
			dmgSprite.SetSize(16, 16);
			dmgSprite.SetSprite("Damage");
			dmgSprite.animationMode = RagePixelSprite.AnimationMode.PlayOnce;
			dmgSprite.PlayAnimation();
			dmgSprite.transform.position = new Vector3(position.x*16, position.y*16, 1);
			// The hit effect sprite is removed after 0.7 seconds.
			Object.Destroy(dmgObject, 0.7f);
		}
		
		if(stack <= 0) {
			// Eternal units notify the side before being removed.
			if(data.ability == "Eternal") {
				side.EternalDragon(data.name);
			}
			KillUnit();
		} else {
			// Each surviving hit raises BattleRage one level, stopping at RAGE4.
			if(data.ability == "BattleRage") {
				if(HasBonus(RAGE4)) {
					//Already at max
				} else if(HasBonus(RAGE3)) {
					GiveBonus(RAGE4);
				} else if(HasBonus(RAGE2)) {
					GiveBonus(RAGE3);
				} else if(HasBonus(RAGE1)) {
					GiveBonus(RAGE2);
				} else {
					GiveBonus(RAGE1);
				}
			}
			UpdateGraphics();
		}
	}
	
	/// <summary>
	/// Removes the unit from its side and tile, moves its sprite to z 100 and destroys it after 10
	/// seconds.
	/// </summary>
	private void KillUnit() {
		side.RemoveUnit(this);
		LeaveMyTile();
		if(spriteObject != null) {
			spriteObject.transform.position = new Vector3(0, 0, 100);
			Object.Destroy(spriteObject, 10);
		}
	}
}
