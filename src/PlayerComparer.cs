/*
 * Orders players ascending by city count, then total income, then name, so a sort puts the
 * strongest player last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class PlayerComparer : IComparer<Player> {
public PlayerComparer() {
}
	public int Compare(Player a,Player b) {
		if(a.TotalCities>b.TotalCities)
			return 1;
		if(a.TotalCities<b.TotalCities)
			return -1;
		if(a.TotalIncome>b.TotalIncome)
			return 1;
		if(a.TotalIncome<b.TotalIncome)
			return -1;
		return a.name.CompareTo(b.name);
	}
}
