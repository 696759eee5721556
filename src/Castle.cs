/*
 * Models one map castle: four building levels (walls, barracks, courtyard, tower) whose sum is
 * Level, which drives upgrade cost, production rate and income. Defenders sit in a barracks slot,
 * a tower slot and an ordered courtyard list whose first entry is the front defender. The swap and
 * cycle methods reorder these slots, and PositionUnits redraws every occupant after the change.
 * Each day RefreshOnDay may add a hero and then advances production, which fills stacks or
 * courtyard slots. The level setters charge gold on increases and build, update or destroy the
 * layered sprites. They need baseSprite, which only Create loads, and Save and Load keep one fixed
 * field order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Castle {
	public bool underSiege=false;
	public bool gotXp=false;
	private GameObject wallSprite;
	private GameObject courtyardSprite;
	private GameObject barracksSprite;
	private GameObject towerSprite;
	/// <summary>
	/// Shared by all castles and loaded once by Create; every building sprite copies its sprite
	/// sheet.
	/// </summary>
	private static GameObject baseSprite;
	public Pos position;
	public Player side;
	public int walls;
	public int barracks;
	/// <summary>
	/// Z positions that layer the building sprites on one tile; units are placed at z 2 to 2.3 by
	/// UnitPosition.
	/// </summary>
	private static int TOWER_DEPTH=3;
	private static int BARRACKS_DEPTH=4;
	private static int WALLS_DEPTH=5;
	private static int COURT_DEPTH=6;
	public int courtyard;
	private int tower;
	/// <summary>
	/// Reset to the tower level each turn by RefreshOnTurn and raised by the tower setter by the
	/// number of levels added.
	/// </summary>
	public int leads;
	/// <summary>
	/// Unit types this castle remembers for production; SetProduction adds to it and trims it at
	/// MaximumOptions entries.
	/// </summary>
	private List<UnitData> productionOptions;

	private UnitData currentProduction;

	public int productionProgress;

	private bool autoStack=true;
	private Unit barracksUnit;

	private Unit towerUnit;

	/// <summary>
	/// Ordered courtyard occupants; index 0 is the front Defender, and units loaded by slot can
	/// leave null gaps.
	/// </summary>
	private List<Unit> courtyardUnits;

	/// <summary>
	/// Result codes returned by the UpgradeWalls, UpgradeTower, UpgradeCourt and UpgradeBarracks
	/// checks.
	/// </summary>
	public static int NOT_ENOUGH_GOLD=1;
	public static int AT_MAXIMUM_LEVEL=2;
	public static int CAN_UPGRADE=0;
	public static int NEED_WALLS=3;
	public static int NOT_CAPITOL=4;
public Castle() {
}

	public bool CanUpgrade {get {
		// A castle other than the capitol stops at one below the capitol's level: with the capitol
		// at level 5, this castle is blocked once it reaches 4. The tower then counts only in the
		// capitol, or at level 0 while the side has no capitol.
		if(side.GetCapitol!=null&&side.GetCapitol!=this&&Level>=side.GetCapitol.Level-1)
			return false;
		if(walls<MaxWalls)
			return true;
		if(barracks<3)
			return true;
		if(courtyard<3)
			return true;
		if(tower<3&&this==side.GetCapitol)
			return true;
		if(tower==0&&side.GetCapitol==null)
			return true;
		return false;
	}}
	/// <summary>
	/// Encodes the unit's slot: 0 when it is not in this castle, 1 for barracks, 2 for tower, and 3
	/// plus the courtyard index, so the second courtyard unit gives 4.
	/// </summary>
	public int UnitPlacement(Unit unit) {
		if(barracksUnit==unit)
			return 1;
		if(towerUnit==unit)
			return 2;
		if(courtyardUnits.Contains(unit))
			return courtyardUnits.IndexOf(unit)+3;
		return 0;
	}
	/// <summary>
	/// Order must match Load exactly: position, the four levels, autoStack, current production id,
	/// option count then option ids, progress, siege and XP flags; units are not written here.
	/// </summary>
	public SaveData Save(SaveData data) {
		data.Put(position.x);
		data.Put(position.y);
		data.Put(walls);
		data.Put(barracks);
		data.Put(tower);
		data.Put(courtyard);
		data.Put(autoStack);
		data.Put(currentProduction.unitId);
		data.Put(productionOptions.Count);
		foreach(UnitData op in productionOptions)
			data.Put(op.unitId);
		data.Put(productionProgress);
		data.Put(underSiege);
		data.Put(gotXp);
		return data;
	}
	/// <summary>
	/// Fills the castle already on the tile at the saved position instead of making a new one. Raw
	/// levels are read first and then passed through the setters; an equal value is not an
	/// increase, so no gold is charged and only sprites are built.
	/// </summary>
	public static Castle Load(SaveData data,Player player,int versionNumber) {
		int x=data.LoadInt;
		int y=data.LoadInt;
		Pos castlePos=new Pos(x,y);
		Castle c=Game.Tile(castlePos).castle;
		c.side=player;
		c.position=castlePos;
		c.walls=data.LoadInt;
		c.barracks=data.LoadInt;
		c.tower=data.LoadInt;
		c.courtyard=data.LoadInt;
		c.Walls=c.walls;
		c.Barracks=c.barracks;
		c.Tower=c.tower;
		c.Courtyard=c.courtyard;
		c.autoStack=data.LoadBool;
		c.currentProduction=UnitData.Of(data.LoadInt);
		int op=data.LoadInt;
		c.productionOptions=new List<UnitData>();
		for(int i=0;i<op;i++)
			c.productionOptions.Add(UnitData.Of(data.LoadInt));
		c.productionProgress=data.LoadInt;
		c.underSiege=data.LoadBool;
		c.gotXp=data.LoadBool;
		return c;
	}
	/// <summary>
	/// Walls 2, barracks 1, courtyard 1 and tower 0 give level 4, which makes UpgradeCost 2000 and
	/// the base ProductionRate 8.
	/// </summary>
	public int Level {get {
		return walls+barracks+courtyard+tower;
	}}
	/// <summary>
	/// Every castle starts at level 0 with only the Stabber option. Only the courtyard sprite is
	/// built here, because the courtyard keeps a sprite even at level 0.
	/// </summary>
	public static Castle Create(Pos position, Player side) {
		Castle c=new Castle();
		c.position=position;
		c.side=side;
		c.walls=0;
		c.barracks=0;
		c.courtyard=0;
		c.tower=0;
		c.autoStack=true;
		c.gotXp=false;
		c.productionOptions=new List<UnitData>();
		c.productionOptions.Add(UnitData.Of("Stabber"));
		c.currentProduction=c.productionOptions[0];
		c.productionProgress=0;
		c.towerUnit=null;
		c.barracksUnit=null;
		c.courtyardUnits=new List<Unit>();
		if(baseSprite==null)
			baseSprite=Resources.Load("CastleSprite") as GameObject;
		RagePixelSpriteSheet cBase=baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
		c.courtyardSprite=new GameObject();
		c.courtyardSprite.AddComponent<RagePixelSprite>();
		c.courtyardSprite.GetComponent<RagePixelSprite>().spriteSheet=cBase;
		c.courtyardSprite.GetComponent<RagePixelSprite>().SetSprite("Court",0);
		c.courtyardSprite.transform.position=new Vector3(position.x*16,position.y*16,COURT_DEPTH);
		c.courtyardSprite.GetComponent<RagePixelSprite>().SetSize(32,32);
		return c;
	}
	public bool CanSwapTower {get {
		// The tower accepts a front courtyard unit only if its Leadership is positive; an occupied
		// tower can always be swapped while the tower level is above 0.
		return tower>0&&(towerUnit!=null||(AvailiableUnit&&courtyardUnits[0].Leadership>0));
	}}
	public bool CanSwapBarracks {get {
		return barracks>0&&(barracksUnit!=null||AvailiableUnit);
	}}
	public bool CanCycle {get {
		return courtyardUnits.Count>1;
	}}
	public bool AvailiableUnit {get {
		return courtyardUnits.Count>0;
	}}
	public void BlastAttack(int attackValue) {
		// Occupants are gathered into a separate list first, so changes DamageUnit makes to the
		// castle's own lists do not disturb the loop; units left with no stack are not redrawn.
		List<Unit> defenders=new List<Unit>();
		foreach(Unit d in courtyardUnits)
			defenders.Add(d);
		if(towerUnit!=null)
			defenders.Add(towerUnit);
		if(barracksUnit!=null)
			defenders.Add(barracksUnit);
		foreach(Unit d in defenders) {
			d.DamageUnit(attackValue);
			if(d.stack>0)
				d.UpdateGraphics();
		}
	}
	public Unit Defender {get {
		// Front defender order: first courtyard unit, else the tower unit, else the barracks unit,
		// else null.
		if(courtyardUnits.Count==0) {
			if(towerUnit!=null)
				return towerUnit;
			if(barracksUnit!=null)
				return barracksUnit;
			return null;
		}
		return courtyardUnits[0];
	}}
	public void SwapTower() {
		// An empty tower takes the front defender. An occupied tower moves its unit to the
		// courtyard front when the courtyard is empty or has room. Otherwise the tower unit and
		// the courtyard front trade places.
		if(towerUnit==null) {
			Unit d=Defender;
			courtyardUnits.Remove(d);
			towerUnit=d;
		}
		else if(!AvailiableUnit||HasSpace) {
			Unit t=towerUnit;
			courtyardUnits.Insert(0,t);
			towerUnit=null;
		}
		else {
			Unit d=Defender;
			Unit t=towerUnit;
			courtyardUnits.Remove(d);
			courtyardUnits.Insert(0,t);
			towerUnit=d;
		}
		PositionUnits();
	}
	public void SwapBarracks() {
		// Same three cases as SwapTower, applied to the barracks slot.
		if(barracksUnit==null) {
			Unit d=Defender;
			courtyardUnits.Remove(d);
			barracksUnit=d;
		}
		else if(!AvailiableUnit||HasSpace) {
			Unit b=barracksUnit;
			courtyardUnits.Insert(0,b);
			barracksUnit=null;
		}
		else {
			Unit d=Defender;
			Unit b=barracksUnit;
			courtyardUnits.Remove(d);
			courtyardUnits.Insert(0,b);
			barracksUnit=d;
		}
		PositionUnits();
	}
	public void CycleUnits() {
		// Sends the front courtyard unit to the back, so the order A, B, C becomes B, C, A.
		Unit d=Defender;
		courtyardUnits.Remove(Defender);
		courtyardUnits.Add(d);
		PositionUnits();
	}
	/// <summary>
	/// Null entries are skipped because loading by slot can leave gaps in the courtyard list.
	/// </summary>
	private void PositionUnits() {
		if(towerUnit!=null)
			towerUnit.UpdateGraphics();
		if(barracksUnit!=null)
			barracksUnit.UpdateGraphics();
		foreach(Unit u in courtyardUnits)
			if(u!=null)
				u.UpdateGraphics();
	}

	public int Tower {get {
		return tower;
	} set {
		// An increase needs a target of 3 or less, enough gold, and walls at least equal to the
		// current tower level; equal or lower values skip gold entirely.
		if(value>tower) {
			if(value>3||side.gold<UpgradeCost)
				return;
			if(tower>walls)
				return;
			// Leads grow by the levels added, so raising the tower from 1 to 3 adds 2.
			leads=leads+value-tower;
			side.gold-=UpgradeCost;
		}
		tower=value;
		if(tower>0) {
			if(towerSprite==null) {
				// HasSpace already sees the new tower, which shrinks capacity. With no barracks
				// and 4 courtyard units, capacity drops to 3, so the front unit moves into the
				// tower.
				if(!HasSpace)
					SwapTower();
				RagePixelSpriteSheet cBase=baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
				towerSprite=new GameObject();
				towerSprite.AddComponent<RagePixelSprite>();
				towerSprite.GetComponent<RagePixelSprite>().spriteSheet=cBase;
				towerSprite.GetComponent<RagePixelSprite>().SetSprite("Tower",tower-1);
				towerSprite.transform.position=new Vector3(position.x*16,position.y*16,TOWER_DEPTH);
				towerSprite.GetComponent<RagePixelSprite>().SetSize(32,32);
			}
			else {
				towerSprite.GetComponent<RagePixelSprite>().SetSprite("Tower",tower-1);
			}
		}
		else if(towerSprite!=null) {
			GameObject.Destroy(towerSprite);
			towerSprite=null;
		}
		PositionUnits();
	}}

	public int Barracks {get {
		return barracks;
	} set {
		// An increase needs a target of 3 or less and enough gold, and level 3 also needs at least
		// 2 walls.
		if(value>barracks) {
			if(value>3||side.gold<UpgradeCost)
				return;
		}
		if(value>barracks&&value>=3&&walls<2)
			return;
		if(value>barracks)
			side.gold-=UpgradeCost;
		barracks=value;
		if(barracks>0) {
			if(barracksSprite==null) {
				// The new barracks slot shrinks courtyard capacity, so a full courtyard sends its
				// front unit into the barracks.
				if(!HasSpace)
					SwapBarracks();
				RagePixelSpriteSheet cBase=baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
				barracksSprite=new GameObject();
				barracksSprite.AddComponent<RagePixelSprite>();
				barracksSprite.GetComponent<RagePixelSprite>().spriteSheet=cBase;
				barracksSprite.GetComponent<RagePixelSprite>().SetSprite("Barrack",barracks-1);
				barracksSprite.transform.position=new Vector3(position.x*16,position.y*16,BARRACKS_DEPTH);
				barracksSprite.GetComponent<RagePixelSprite>().SetSize(32,32);
			}
			else {
				barracksSprite.GetComponent<RagePixelSprite>().SetSprite("Barrack",barracks-1);
			}
		}
		else if(barracksSprite!=null) {
			GameObject.Destroy(barracksSprite);
			barracksSprite=null;
		}
		PositionUnits();
	}}

	public int MaxWalls {
		get {
			// Mountain sides get a fourth wall level.
			if(side.SpecialPower==Player.MOUNTAIN)
				return 4;
			return 3;
		}
	}
	public int Walls {get {
		return walls;
	} set {
		if(value>walls) {
			if(value>MaxWalls||side.gold<UpgradeCost)
				return;
		}
		if(value>walls)
			side.gold-=UpgradeCost;
		walls=value;
		if(walls>0) {
			if(wallSprite==null) {
				RagePixelSpriteSheet cBase=baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
				wallSprite=new GameObject();
				wallSprite.AddComponent<RagePixelSprite>();
				wallSprite.GetComponent<RagePixelSprite>().spriteSheet=cBase;
				wallSprite.GetComponent<RagePixelSprite>().SetSprite("Walls",walls-1);
				wallSprite.transform.position=new Vector3(position.x*16,position.y*16,WALLS_DEPTH);
				wallSprite.GetComponent<RagePixelSprite>().SetSize(32,32);
			}
			else {
				wallSprite.GetComponent<RagePixelSprite>().SetSprite("Walls",walls-1);
			}
		}
		else if(wallSprite!=null) {
			GameObject.Destroy(wallSprite);
			wallSprite=null;
		}
	}}

	public int Courtyard {get {
		return courtyard;
	} set {
		if(value>courtyard) {
			if(value>3||side.gold<UpgradeCost)
				return;
		}
		// Courtyard level 1 needs no walls; any level above 1 needs at least one wall.
		if(value>courtyard&&walls<1&&value>1)
			return;
		if(value>courtyard)
			side.gold-=UpgradeCost;
		courtyard=value;
		if(courtyardSprite==null) {
			RagePixelSpriteSheet cBase=baseSprite.GetComponent<RagePixelSprite>().spriteSheet;
			courtyardSprite=new GameObject();
			courtyardSprite.AddComponent<RagePixelSprite>();
			courtyardSprite.GetComponent<RagePixelSprite>().spriteSheet=cBase;
			// The court frame is the level itself, so level 0 has a frame, while the other
			// buildings use level minus one.
			courtyardSprite.GetComponent<RagePixelSprite>().SetSprite("Court",courtyard);
			courtyardSprite.transform.position=new Vector3(position.x*16,position.y*16,COURT_DEPTH);
			courtyardSprite.GetComponent<RagePixelSprite>().SetSize(32,32);
		}
		else {
			courtyardSprite.GetComponent<RagePixelSprite>().SetSprite("Court",courtyard);
		}
	}}
	public void RefreshOnDay() {
		bool heroic=false;
		// Heroes appear only on day 2. A human side uses up the one-time Game.heroic flag. A
		// non-barbarian AI always gets one at difficulty 4, gets one when Random.Range(0,10) is
		// below 7 at difficulty 3 (7 of 10 values), and below 3 at difficulty 2.
		if(!side.aiControlled&&Game.heroic&&Game.currentDay==2) {
			heroic=true;
			Game.heroic=false;
		}
		if(side.aiControlled&&Game.difficultySetting==4&&Game.currentDay==2&&!side.barbarian)
			heroic=true;
		if(side.aiControlled&&Game.difficultySetting==3&&Game.currentDay==2&&!side.barbarian&&UnityEngine.Random.Range(0,10)<7)
			heroic=true;
		if(side.aiControlled&&Game.difficultySetting==2&&Game.currentDay==2&&!side.barbarian&&UnityEngine.Random.Range(0,10)<3)
			heroic=true;
		if(heroic) {
			int strength=1;
			if(Unlockables.HasRune(Unlockables.HEROICMIGHT))
				strength=2;
			Unit h=Unit.CreateUnit(UnitData.Of("Hero"),side,strength,position);
			// The hero is added without checking HasSpace.
			courtyardUnits.Add(h);
		}
		if(side.CanProduce)
			ProgressProduction();
	}
	public void RefreshOnTurn() {
		if(!side.aiControlled)
			Popup.Add(position.x*16+16,position.y*16+16,0);
		// Leads reset to the tower level each turn.
		leads=tower;
	}

	public int Income {get {
		// Tower 1, courtyard 2, barracks 1 and walls 1 give 300+200+25+25+50 = 600. Easy settings
		// raise human income, and hard ones cut it while raising AI income.
		int income=tower*300+courtyard*100+barracks*25+walls*25+50;
		if(Game.difficultySetting==0&&!side.aiControlled)
			income+=200;
		if(Game.difficultySetting==1&&!side.aiControlled)
			income+=100;
		if(Game.difficultySetting==3&&!side.aiControlled)
			income-=50;
		if(Game.difficultySetting==4&&!side.aiControlled)
			income-=50;
		if(Game.difficultySetting==3&&side.aiControlled)
			income+=50;
		if(Game.difficultySetting==4&&side.aiControlled)
			income+=100;
		// Greed adds half of the total after the MINING bonus, rounded down, so 600 becomes 900.
		if(!side.aiControlled) {
			if(Unlockables.HasRune(Unlockables.MINING))
				income+=25*courtyard+50*tower;
			if(Game.greed)
				income+=income/2;
		}
		return income;
	}}
	public bool CanUpgradeAndHaveMoney {get {
		return CanUpgrade&&!(UpgradeCost>side.gold);
	}}
	public int UpgradeCost {get {
		// 500 per level, halved for mountain sides and never below 500: level 3 costs 1500, or 750
		// on a mountain; level 0 costs 500.
		int uc=Level*500;
		if(side.SpecialPower==Player.MOUNTAIN)
			uc/=2;
		if(uc<500)
			uc=500;
		return uc;
	}}
	public bool HasProductionOption(UnitData d) {
		return productionOptions.Contains(d);
	}
	public UnitData CurrentProduction {get {
		return currentProduction;
	}}
	private int MaximumOptions {get {
		return 8;
	}}
	public void InitCity() {
		productionOptions.Clear();
		currentProduction=UnitData.Of(side.productionUnits[0]);
		productionOptions.Add(currentProduction);
		// Progress starts at one day's rate below the cost, so the next ProgressProduction reaches
		// the cost exactly, provided the rate has not changed.
		productionProgress=currentProduction.productionCost-ProductionRate;
	}
	public bool HasSpace {get {
		// Capacity shrinks as slots are built: 4 with neither barracks nor tower, 3 with one, 2
		// with both; null gaps count as entries.
		if(barracks==0&&tower==0)
			return courtyardUnits.Count<4;
		else if(barracks>0&&tower>0)
			return courtyardUnits.Count<2;
		return courtyardUnits.Count<3;
	}}
	public string ProductionString() {
		string ps=string.Empty;
		if(productionProgress+ProductionRate<currentProduction.productionCost) {
			// Turns remaining are the day starts still needed, rounded up: cost 10, progress 3 and
			// rate 2 give (7+1)/2 = 4, and progress 4 gives (6+1)/2 = 3.
			int turns=(currentProduction.productionCost-productionProgress+ProductionRate-1)/ProductionRate;
			if(turns>1)
				ps=ps+turns+" Turns";
			if(turns==1)
				ps=ps+turns+" Turn";
		}
		else {
			// When the next day reaches the cost, this shows how many units the progress covers:
			// progress 7, rate 5 and cost 4 give x 3.
			int stack=(productionProgress+ProductionRate)/currentProduction.productionCost;
			ps=ps+"x "+stack;
		}
		if(underSiege)
			ps="Sieged";
		return ps;
	}
	private int ProductionRate {get {
		// Twice the level, at least 1. A barracks unit adds the full rate if its power is at least
		// that of the unit being produced, else a share by power ratio: rate 6 and power 2 against
		// 3 add 6*2/3 = 4.
		int rate=Level*2;
		if(rate<1)
			rate=1;
		if(barracksUnit!=null) {
			if(barracksUnit.data.power>=currentProduction.power)
				rate+=rate;
			else
				rate+=(rate)*(barracksUnit.data.power)/(currentProduction.power);
		}
		// Runes, growth and the difficulty adjustments skip barbarian sides; siege then forces the
		// rate to 1.
		if(!side.barbarian) {
			if(!side.aiControlled) {
				if(Unlockables.HasRune(Unlockables.TRAINING))
					rate+=rate/2;
				if(Unlockables.HasRune(Unlockables.RECRUITMENT))
					rate++;
				if(Game.growth&&side.GetCapitol==this)
					rate+=Level;
			}
			if(Game.difficultySetting==0&&side.aiControlled)
				rate--;
			if(Game.difficultySetting==3&&side.aiControlled)
				rate++;
			if(Game.difficultySetting==4&&side.aiControlled)
				rate+=2;
		}
		if(underSiege || rate < 1)
			rate = 1;
		return rate;
	}}
	public int BuildCost {get {
		// Each fielded unit of the type being produced adds its stack to the price. Base cost 10
		// with two such units of stack 3 and 4 costs 17, and a human side past 20 sees a guide.
		int penalty=0;
		foreach(Unit u in side.units)
			if(u.data==currentProduction)
				penalty+=u.stack;
		if(penalty>20&&!side.aiControlled)
			BattleGuide.showGuide(BattleGuide.MANY_UNITS);
		return currentProduction.productionCost+penalty;
	}}
	private void ProgressProduction() {
		// After adding one day's rate, each pass spends progress on one unit until a pass does
		// nothing. Passes run while progress reaches the base cost but subtract BuildCost, which
		// includes the fielded-stack penalty.
		productionProgress+=ProductionRate;
		bool done;
		do {
			done=true;
			if(productionProgress>=currentProduction.productionCost) {
				if(autoStack)
					foreach(Unit u in courtyardUnits)
						if(done&&u.data==currentProduction&&u.stack<u.MaxStack) {
							u.IncreaseStack();
							productionProgress-=BuildCost;
							done=false;
						}
				if(done&&HasSpace) {
					productionProgress-=BuildCost;
					Unit u=Unit.CreateUnit(currentProduction,side,1,position);
					courtyardUnits.Add(u);
					done=false;
				}
				if(done&&towerUnit!=null&&towerUnit.data==currentProduction&&towerUnit.stack<4) {
					towerUnit.IncreaseStack();
					productionProgress-=BuildCost;
					done=false;
				}
				if(done&&barracksUnit!=null&&barracksUnit.data==currentProduction&&barracksUnit.stack<4) {
					barracksUnit.IncreaseStack();
					productionProgress-=BuildCost;
					done=false;
				}
			}
		} while(!done);
		// Stored progress is capped at four units' base cost, 40 for cost 10, and siege ends after
		// the production day.
		if(productionProgress>currentProduction.productionCost*4)
			productionProgress=currentProduction.productionCost*4;
		underSiege=false;
	}
	public int DefenderCount {get {
		int count=courtyardUnits.Count;
		if(barracksUnit!=null)
			count++;
		if(towerUnit!=null)
			count++;
		return count;
	}}
	public Unit BarracksUnit {get {
		return barracksUnit;
	} set {
		barracksUnit=value;
		PositionUnits();
	}}
	public Unit TowerUnit {get {
		return towerUnit;
	} set {
		towerUnit=value;
		PositionUnits();
	}}
	public int TowerAttackBonus {get {
		return tower;
	}}
	private int WallBonus {get {
		if(walls>0&&!side.aiControlled&&Unlockables.HasRune(Unlockables.IRONWALL))
			return walls+1;
		return walls;
	}}
	/// <summary>
	/// The tower level counts only while the tower is occupied: walls 2 plus a manned tower 1 give
	/// 3, or 4 with IRONWALL for a human side.
	/// </summary>
	public int CityDefenceBonus {get {
		int defence=WallBonus;
		if(towerUnit!=null)
			defence+=tower;
		return defence;
	}}
	/// <summary>
	/// Clears the unit from whichever slot holds it; a unit not in the castle only causes a redraw.
	/// </summary>
	public void RemoveUnit(Unit unit) {
		if(barracksUnit==unit)
			barracksUnit=null;
		if(towerUnit==unit)
			towerUnit=null;
		if(courtyardUnits.Contains(unit))
			courtyardUnits.Remove(unit);
		PositionUnits();
	}
	public void EnterCastle(Unit unit) {
		// New arrivals go to the front and become the Defender.
		courtyardUnits.Insert(0,unit);
		PositionUnits();
	}
	/// <summary>
	/// Puts a loaded unit in its saved courtyard slot. Units load in any order, so a slot before
	/// it stays empty until its own unit loads.
	/// </summary>
	public void EnterCastle(Unit unit,int slot) {
		// Pads with nulls up to the slot: slot 2 in an empty list gives null, null, unit.
		while(courtyardUnits.Count<=slot)
			courtyardUnits.Add(null);
		courtyardUnits[slot]=unit;
	}
	public List<UnitData> ProductionSelection {get {
		// Remembered options come first, then the side's units for the current barracks level,
		// with duplicates skipped by AddOption.
		List<UnitData> unique=new List<UnitData>();
		foreach(UnitData op in productionOptions)
			unique.Add(op);
		foreach(string sop in side.UnitsForLevel(barracks))
			AddOption(unique,UnitData.Of(sop));
		return unique;
	}}
	public List<UnitData> LockedSelection {get {
		// Units from the side's level-3 list that are not in the current selection.
		List<UnitData> df=ProductionSelection;
		List<UnitData> unique=new List<UnitData>();
		foreach(string sop in side.UnitsForLevel(3)) {
			UnitData op=UnitData.Of(sop);
			if(!df.Contains(op))
				unique.Add(op);
		}
		return unique;
	}}

	private void AddOption(List<UnitData> d,UnitData op) {
		if(d.Contains(op)==false)
			d.Add(op);
	}
	public void SetProduction(UnitData newProduction) {
		// Nothing happens for the current type or when the side cannot act here. Otherwise the
		// action is spent before any purchase check. A new type evicts the oldest option when 8
		// are held, and a human side pays crystal or diamonds for cost 1 or 2 types; if the
		// payment fails, it returns without switching.
		if(newProduction==currentProduction)
			return;
		if (!side.CanDoAction(position))
			return;
		side.DoAction(position);
		if(!productionOptions.Contains(newProduction)) {
			if(productionOptions.Count>=MaximumOptions) {
				productionOptions.Remove(newProduction);
				productionOptions.RemoveAt(0);
				productionOptions.Add(newProduction);
			}
			if(!side.aiControlled) {
				if(newProduction.cost==1&&!Unlockables.Instance.BuyWithCrystal(1))
					return;
				if(newProduction.cost==2&&!Unlockables.Instance.BuyWithDiamonds(1))
					return;
			}
			productionOptions.Add(newProduction);
		}
		currentProduction=newProduction;
	}
	public Vector3 UnitPosition(Unit unit) {
		// Offsets within the tile at 16 pixels per map cell. The tower sits top-left, the barracks
		// top-right, and courtyard slots around the base. With a tower, the third courtyard unit
		// takes the fourth slot's spot; units not placed fall back below and left of the tile.
		if(unit==towerUnit)
			return new Vector3(position.x*16,position.y*16+16,2);
		if(unit==barracksUnit)
			return new Vector3(position.x*16+16,position.y*16+16,2);
		if(courtyardUnits.Contains(unit)) {
			int index=courtyardUnits.IndexOf(unit);
			if(index==0)
				return new Vector3(position.x*16+2,position.y*16+2,2);
			if(index==1)
				return new Vector3(position.x*16+14,position.y*16+3,2.1f);
			if(index==2&&tower==0)
				return new Vector3(position.x*16+3,position.y*16+14,2.2f);
			if(index==3||(index==2&&tower>0))
				return new Vector3(position.x*16+13,position.y*16+16,2.3f);
		}
		return new Vector3(position.x*16-4,position.y*16-4,2);
	}
	public void ConvertProduction() {
		// Each option maps to the side's equivalent for its style. Unique options and those
		// without an equivalent are dropped, styleless ones are kept, and duplicates are skipped
		// up to 8. Progress restarts at 0, and the current production follows its equivalent, else
		// the first kept option or the side's first unit.
		List<UnitData> newOptions=new List<UnitData>();
		productionProgress=0;
		for(int i=0;i<productionOptions.Count;i++) {
			if(newOptions.Count<MaximumOptions) {
				if(productionOptions[i].style=="Unique")
					continue;
				if(productionOptions[i].style!=null) {
					UnitData sec=side.GetEquivalent(productionOptions[i].style);
					if(sec!=null) {
						if(currentProduction==productionOptions[i])
							currentProduction=sec;
						if(newOptions.Contains(sec)==false)
							newOptions.Add(sec);
					}
				}
				else {
					if(newOptions.Contains(productionOptions[i])==false)
						newOptions.Add(productionOptions[i]);
				}
			}
		}
		if(newOptions.Contains(currentProduction)==false) {
			if(newOptions.Count>0)
				currentProduction=newOptions[0];
			else
				currentProduction=UnitData.Of(side.productionUnits[0]);
		}
		productionOptions=newOptions;
	}
	public int UpgradeWalls {get {
		// Gold is checked before the level cap, so a maxed castle short of gold reports
		// NOT_ENOUGH_GOLD.
		if(side.gold<UpgradeCost)
			return NOT_ENOUGH_GOLD;
		if(walls>=MaxWalls)
			return AT_MAXIMUM_LEVEL;
		return CAN_UPGRADE;
	}}
	public int UpgradeTower {get {
		// Only the capitol may raise its tower past 1; with no capitol one level is allowed. The
		// tower may exceed walls by at most one: walls 1 allow tower 2.
		if(side.GetCapitol!=null&&side.GetCapitol!=this)
			return NOT_CAPITOL;
		if(side.gold<UpgradeCost)
			return NOT_ENOUGH_GOLD;
		if(tower>=3||(tower>=1&&side.GetCapitol==null))
			return AT_MAXIMUM_LEVEL;
		if(tower>=walls+1)
			return NEED_WALLS;
		return CAN_UPGRADE;
	}}
	public int UpgradeCourt {get {
		if(side.gold<UpgradeCost)
			return NOT_ENOUGH_GOLD;
		if(courtyard>=3)
			return AT_MAXIMUM_LEVEL;
		if(walls==0&&courtyard>0)
			return NEED_WALLS;
		return CAN_UPGRADE;
	}}
	/// <summary>
	/// The third barracks level needs two walls.
	/// </summary>
	public int UpgradeBarracks {get {
		if(side.gold<UpgradeCost)
			return NOT_ENOUGH_GOLD;
		if(barracks>=3)
			return AT_MAXIMUM_LEVEL;
		if(walls<2&&barracks>=2)
			return NEED_WALLS;
		return CAN_UPGRADE;
	}}
}
