// Stand-ins for the ad banner and the store billing plugins. Neither is the real service: the ad
// plugin shows nothing, and billing always answers that it is not available, so nothing is ever
// bought or granted through it. The game sets the answer handlers; of them this stand-in only
// ever calls billingNotSupported.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdMobPlugin : MonoBehaviour {
	public void Reconfigure() { }
	public void Load() { }
	public void Hide() { }
	public bool IsVisible() { return false; }
}

public class GoogleSkuInfo {
	public string productId;
	public string title;
	public string price;
}

public static class GoogleIAB {
	public static Action billingSupported;
	public static Action<string> billingNotSupported;
	public static Action<List<GoogleSkuInfo>> inventoryQueried;
	public static Action<string> purchaseSucceeded;

	public static void init() {
		if (billingNotSupported != null) {
			billingNotSupported("Billing is not available.");
		}
	}
	// Without billing there is no inventory to send and nothing to buy, so neither call answers.
	public static void queryInventory(string[] skus) { }
	public static void purchaseProduct(string productId) { }
}
