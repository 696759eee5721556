/*
 * Runs an in-game store whose catalogue comes from the Purchases text resource. Entries with a
 * positive cost are real-money products sold through GoogleIAB, and those with a negative cost are
 * bought with crystals. LoadPurchases fills allPurchases and the SKU list, and ResetShopList
 * filters entries through PurchaseValid into purchases, taking titles and prices from the store
 * data given to SetSkus. OnGUI lays the offered items out in a paged grid, and DrawPurchase draws
 * each tile and handles its click.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A catalogue entry: a cost above zero is a store product, and a cost below zero is a price of
/// -cost crystals.
/// </summary>
class Purchase {
	public string id;
	public string name;
	public float cost;
	public string viewCost;
	public string desc;
}
public class Shop
{
	int focusCount;
	string[] skus;
	List<GoogleSkuInfo> skuList;

	static Shop INSTANCE;
	
	static int IMAGE_SIZE = 48;
	static int NAME_WIDTH = 128;
	static int PRICE_WIDTH = 48;

	Dictionary<string, Purchase> allPurchases;
	Dictionary<string, Purchase> purchases;

	static int y;

	int startId;
	/// <summary>
	/// Countdown set to 2 when an unaffordable crystal item is clicked and lowered by Update; while
	/// it is above zero, that tile shows a shortage message.
	/// </summary>
	float needMoreCrystals;

	public void SetSkus(List<GoogleSkuInfo> skus) {
		skuList = skus;
		ResetShopList();
	}

	/// <summary>
	/// Store products join only when they appear in skuList. Their Purchase objects are shared with
	/// allPurchases, so the store title and price persist across resets. Dictionary.Add throws if a
	/// product id reaches purchases twice.
	/// </summary>
	public void ResetShopList() {
		if (allPurchases == null) {
			LoadPurchases();
		}
		purchases = new Dictionary<string, Purchase>();
		foreach (Purchase p in allPurchases.Values) {
			if (p.cost < 0) {
				if (PurchaseValid(p.id)) {
					purchases.Add(p.id, p);
				}
			}
		}
		if (skuList != null) {
			foreach (GoogleSkuInfo sku in skuList) {

				if (allPurchases.ContainsKey(sku.productId)) {
					Purchase temp = allPurchases[sku.productId];
					temp.name = sku.title;
					temp.viewCost = sku.price;
					if (PurchaseValid(temp.id)) {
						purchases.Add(temp.id, temp);
					}
				}
			}
		}
	}

	public string[] GetBaseSkuList() {
		if(allPurchases == null) {
			LoadPurchases();
		}
		return skus;
	}

	public void OpenAt(string product, int focusCount) {
		this.focusCount = focusCount;
		startId = 0;
		int c = 0;
		if(allPurchases == null) {
			LoadPurchases();
		}
		// This is the position in dictionary enumeration order, the same order that OnGUI walks
		// allPurchases.Keys. If the product is absent, the list opens from its first item.
		foreach(string s in purchases.Keys) {
			if(s == product) {
				startId = c;
			}
			c++;
		}
	}

	/// <summary>
	/// The next Instance access then builds a new Shop, which reloads the catalogue.
	/// </summary>
	public static void Reset() {
		INSTANCE = null;
	}

	public static Shop Instance {
		get {
			if (INSTANCE == null) {
				INSTANCE = new Shop();
			}
			return INSTANCE;
		}
	}

	Purchase Get(string id) {
		if(allPurchases == null) {
			LoadPurchases();
		}
		if(!purchases.ContainsKey(id)) {
			return null;
		}
		return purchases[id];
	}

	/// <summary>
	/// Each line must read id|name|cost. A blank or short line fails at indexing, and a repeated id
	/// throws from Dictionary.Add.
	/// </summary>
	void LoadPurchases() {
		TextAsset txt = Resources.Load("Purchases") as TextAsset;

		string[] s = txt.text.Split('\n');

		allPurchases = new Dictionary<string, Purchase>();
		List<string> sk = new List<string>();
		foreach (string str in s) {

			string[] ss = str.Split('|');
			Purchase p = new Purchase();
			p.id = ss[0];
			p.name = ss[1];
			p.cost = float.Parse(ss[2]);
			p.desc = "Description";
			if(p.cost > 0) {
				sk.Add(p.id);
			}
			allPurchases.Add(p.id, p);
		}
		skus = sk.ToArray();
		ResetShopList();
	}

	bool PurchaseValid(string id) {
		int check = -1;
		// The rfive prefix must be tested before plain r, because rfive ids also start with r and
		// their text after one character is not a number.
		if(id.StartsWith("rfive")) {
			if(Unlockables.Instance.playerLevels[int.Parse(id.Substring(5))] > 0) {
				return false;
			}
			check = int.Parse(id.Substring(5));
		}else if(id.StartsWith("r")) {
			if(Unlockables.Instance.playerLevels[int.Parse(id.Substring(1))] > 0) {
				return false;
			}
			check = int.Parse(id.Substring(1));
		}else if(id.StartsWith("f")) {
			if(Unlockables.Instance.playerLevels[int.Parse(id.Substring(1))] > 0) {
				return false;
			}
			check = int.Parse(id.Substring(1));
		}else if(id == "all") {
			for(int i = 1; i < 7; i++) {
				if(Unlockables.Instance.playerLevels[i] < 1){
					return true;
				}
			}
			return false;
		}else if( id == "ads") {
			return !Unlockables.Instance.NoAds;
		}else if (id == "cx") {
			return !Unlockables.Instance.unlockedGiantCrystals;
		}else if(id.StartsWith("h")) {
			check = int.Parse(id.Substring(1));
			if(Unlockables.Instance.playerLevels[check] == 0) {
				return false;
			}
			if(Unlockables.Instance.playerLevels[check] == 6) {
				return false;
			}
			if(Unlockables.Instance.RequiredCrystals(check) < 1000) {
				return false;
			}
			check = -1;
		}
		// Extra gates apply to items 3 to 6 of both the f and r lines: 5 wins, 5 runes, 25
		// diamonds or 2500 crystals. Ids matching no rule, such as d1, are offered.
		if(id == "f3" && Unlockables.Instance.Wins < 5) {
			return false;
		}
		if(id == "f4" && Unlockables.Instance.Runes < 5) {
			return false;
		}
		if(id == "f5" && Unlockables.Instance.diamonds < 25) {
			return false;
		}
		if(id == "f6" && Unlockables.Instance.crystals < 2500) {
			return false;
		}
		
		if(id == "r3" && Unlockables.Instance.Wins < 5) {
			return false;
		}
		if(id == "r4" && Unlockables.Instance.Runes < 5) {
			return false;
		}
		if(id == "r5" && Unlockables.Instance.diamonds < 25) {
			return false;
		}
		if(id == "r6" && Unlockables.Instance.crystals < 2500) {
			return false;
		}
		return true;
	}
	
	public void OnGUI(Vector2 screen, float h) {
		int size = (IMAGE_SIZE + NAME_WIDTH + PRICE_WIDTH);
		int gb = IMAGE_SIZE;

		float gx = 5;
		// Tiles are 224 by 48 pixels; count is the number of tiles per row and flush the number of
		// rows that fit in h. With a screen width of 800 and h of 400, count is 3 and flush is 6.
		int count = (int)Mathf.Floor((screen.x - gx)/(size + gx));
		int flush = (int)Mathf.Floor((h - 10)/(gb + 10));

		if(focusCount > 0) {
			count = 1;
		}

		// Spreads the leftover width into gaps. Gaps over 10 pixels are capped and the row is
		// centred instead, so at width 800 gx becomes 10 and gfix 54.
		gx = (screen.x - count * size)/(count + 1);

		float gfix = gx;

		if(gx > 10) {
			gx = 10;
			gfix = screen.x / 2 - (count * size + (count - 1) * gx)/2;
		}
		float x = gfix;
		float y = 10;

		if(allPurchases == null) {
			LoadPurchases();
		}
		int s = startId;
		int cc = 0;
		int flushCount = 0;

		// Without store data, a full-row button that connects or queries inventory takes the first
		// row, so one fewer row is left for items.
		if(skuList == null) {
			if(!GameSetup.canBill) {
				if(GUI.Button(new Rect(gfix, y, size + (gx + size) * (count - 1), gb), "Connect to Play Store.")) {
					GameSetup.InitGooglePlayStore();
				}
			}else {
				if(GUI.Button(new Rect(gfix, y, size + (gx + size) * (count - 1), gb), "Refresh Play Store.")) {
					GoogleIAB.queryInventory(GetBaseSkuList());
				}
			}
			flush--;
			y += 10 + gb;
		}
		foreach(string i in allPurchases.Keys) {
			if(purchases.ContainsKey(i)) {


			
				// s counts down across every offered item and skips the first startId of them, so
				// afterwards it equals minus the number drawn.
				if(s > 0) {
					s--;
					continue;
				}else {
					s--;
				}
				DrawPurchase(i, new Rect(x, y, size, gb));
				x += gx + size;
				cc ++;
				// In focus mode each tile is its own row, so this stops after focusCount tiles and
				// moves the cursor to the bottom row for MORE.
				if(flushCount >= focusCount - 1 && focusCount > 0) {
					x = gfix;
					y = h - gb - 10;
					break;
				}else if(count == 1 && y + (10 + gb) * 3 >= h && purchases.Count > flush * count) {
					x = gfix;
					y = h - gb - 10;
					break;
				}
				
				// On the last row, stops one tile short so that MORE takes the final slot.
				if(cc == count -1 && flushCount >= flush - 1 && purchases.Count > flush*count) {
					break;
				}
				if(cc >= count) {
					x = gfix;
					cc = 0;
					y += 10 + gb;
					flushCount++;
				}
			}
		}
		if(purchases.Count > flush * count && GUI.Button(new Rect(x, y, size, gb), "MORE")) {
			// For example, startId 0 with five tiles drawn leaves s at -5, so the next page starts
			// at 5. Past the end the list wraps to the first item, and leaving focus mode restarts
			// at 0.
			startId -= s;
			if(focusCount > 0) {
				startId = 0;
				focusCount = 0;
			}
			if(startId >= purchases.Count) {
				startId = 0;
			}
		}
	}

	public void ShowProduct(Rect p, string id) {
		DrawPurchase(id, p);
	}

	public void Update(float t) {
		if(needMoreCrystals > 0) {
			needMoreCrystals -= t;
		}
	}

	/// <summary>
	/// Coordinates inside the group are tile-local: a 48 pixel icon on the left, the price on the
	/// right and the name between them. Every return must end the group first.
	/// </summary>
	void DrawPurchase(string id, Rect pos) {
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.BeginGroup(pos);

		Rect imageRect = new Rect(0,0, IMAGE_SIZE, IMAGE_SIZE);
		Rect nameRect = new Rect(IMAGE_SIZE, 0, pos.width - IMAGE_SIZE - PRICE_WIDTH, IMAGE_SIZE);
		Rect priceRect = new Rect(pos.width - PRICE_WIDTH, 0, PRICE_WIDTH, IMAGE_SIZE);
		Purchase p = Get(id);
		if(p == null && !allPurchases.ContainsKey(id)) {
			GUI.EndGroup();
			return;
		}
		// An item that is known but not offered, such as a store product with no store data yet,
		// draws a placeholder instead.
		if(p == null) {
			if(GameSetup.canBill) {
				if(GUI.Button(new Rect(0, 0, pos.width, IMAGE_SIZE), "Refresh Store")) {
					GoogleIAB.queryInventory(GetBaseSkuList());
				}
			}else{
				GUI.color = Color.gray;
				GUI.Button(new Rect(0, 0, pos.width, IMAGE_SIZE), "Store not availiable");
				GUI.color = Color.white;
			}
			GUI.EndGroup();
			return;
		}else {
			// The empty full-tile button is drawn first so the icon and labels render over it and
			// the whole tile stays clickable.
			if(GameSetup.pendingPurchses.Contains(id)) {
				GUI.color = Color.gray;
				GUI.Button(new Rect(0, 0, pos.width, IMAGE_SIZE), string.Empty);
				GUI.color = Color.white;
			}else if(p.cost < 0 && Unlockables.Instance.crystals < -p.cost) {
				GUI.color = Color.gray;
				if(GUI.Button(new Rect(0, 0, pos.width, IMAGE_SIZE), string.Empty)) {
					needMoreCrystals = 2;
				}
				GUI.color = Color.white;

			}else if(GUI.Button(new Rect(0, 0, pos.width, IMAGE_SIZE), string.Empty)) {
				if(p.cost > 0) {
					GoogleIAB.purchaseProduct(id);
				}else {
					// Crystal items are granted only when BuyWithCrystal reports success.
					if(Unlockables.Instance.BuyWithCrystal((int)-p.cost)) {
						Unlockables.Instance.HandlePurchase(id);
					}
				}
			}
		}
		if(id == "rfive1") {
			Gfx.DrawUnit(imageRect, "Ent");
		}
		if(id == "rfive2") {
			Gfx.DrawUnit(imageRect, "Bezerker");
		}
		if(id == "rfive3") {
			Gfx.DrawUnit(imageRect, "Vampire");
		}
		if(id == "rfive4") {
			Gfx.DrawUnit(imageRect, "Assassin");
		}
		if(id == "rfive5") {
			Gfx.DrawUnit(imageRect, "Giant");
		}
		if(id == "rfive6") {
			Gfx.DrawUnit(imageRect, "Dire Howler");
		}
		
		if(id == "f1") {
			Gfx.DrawUnit(imageRect, "Elf Ranger");
		}
		if(id == "f2") {
			Gfx.DrawUnit(imageRect, "Axe Dwarf");
		}
		
		if(id == "f3") {
			Gfx.DrawUnit(imageRect, "Skel Stabber");
		}
		if(id == "f4") {
			Gfx.DrawUnit(imageRect, "Dark Hunter");
		}
		if(id == "f5") {
			Gfx.DrawUnit(imageRect, "Ice Bear");
		}
		if(id == "f6") {
			Gfx.DrawUnit(imageRect, "Howler Rider");
		}
		
		if(id == "r3") {
			Gfx.DrawUnit(imageRect, "Skel Stabber");
		}
		if(id == "r4") {
			Gfx.DrawUnit(imageRect, "Dark Hunter");
		}
		if(id == "r5") {
			Gfx.DrawUnit(imageRect, "Ice Bear");
		}
		if(id == "r6") {
			Gfx.DrawUnit(imageRect, "Howler Rider");
		}
		if(id == "all") {
			Gfx.DrawUnit(imageRect, "Dragon Rider");
		}
		
		if(id == "cx") {
			Gfx.RenderCrystal(imageRect.x, imageRect.y, imageRect.width, 2);
		}

		// Each diamond tier uses a smaller inset: d1 is drawn 32 pixels wide and d5 the full 48.
		if(id == "d1") {
			Gfx.RenderDiamond(imageRect.x + 8, imageRect.y + 4, imageRect.width - 16);
		}
		if(id == "d2") {
			Gfx.RenderDiamond(imageRect.x + 6, imageRect.y + 3, imageRect.width - 12);
		}
		if(id == "d3") {
			Gfx.RenderDiamond(imageRect.x + 4, imageRect.y + 2, imageRect.width - 8);
		}
		if(id == "d4") {
			Gfx.RenderDiamond(imageRect.x + 2, imageRect.y + 1, imageRect.width - 4);
		}
		if(id == "d5") {
			Gfx.RenderDiamond(imageRect.x, imageRect.y, imageRect.width);
		}

		if(id == "h0") {
			Gfx.DrawUnit(imageRect, "Paladin");
		}
		if(id == "h1") {
			Gfx.DrawUnit(imageRect, "Green Dragon");
		}
		if(id == "h2") {
			Gfx.DrawUnit(imageRect, "Battle Lord");
		}
		if(id == "h3") {
			Gfx.DrawUnit(imageRect, "Skel Dragon");
		}
		
		if(id == "h4") {
			Gfx.DrawUnit(imageRect, "Dragon Rider");
		}
		if(id == "h5") {
			Gfx.DrawUnit(imageRect, "Ice Troll");
		}
		
		if(id == "h6") {
			Gfx.DrawUnit(imageRect, "Pyrosmith");
		}
		if(p.cost > 0) {			
			GUI.Label(nameRect, p.name.Replace("(8 bit Warlords of Magic)", string.Empty));
			if(p.viewCost != null) {
				GUI.Label(priceRect, p.viewCost);
			}
		}else {
			// The shortage message shows only while the countdown runs and the item is still
			// unaffordable.
			if(needMoreCrystals > 0 && -p.cost> Unlockables.Instance.crystals) {
				GUI.Label(nameRect, "Need more crystals");
			}else {
				GUI.Label(nameRect, p.name.Replace("(8 bit Warlords of Magic)", string.Empty));
			}
			// The amount is shifted 16 pixels right to sit beside the crystal icon.
			GUI.Label(new Rect(priceRect.x + 16, priceRect.y, priceRect.width - 16, priceRect.height), (-p.cost).ToString());
			Gfx.RenderCrystal(priceRect.x - 20, priceRect.y + priceRect.height/2 - 24, 48, 0);
		}
		GUI.EndGroup();
		
		y += 48;
	}
}
