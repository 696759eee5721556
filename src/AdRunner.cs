/*
 * Shows a banner ad unless the player owns the no-ads unlock, and reports the pixel height other
 * code should leave free for it. Setup runs again after any pause or screen-width change. Update
 * copies the scene's plugin into the static ams each frame so the static AdHeight can check
 * whether the ad is visible.
 */
using UnityEngine;

public class AdRunner : MonoBehaviour {
	
	public AdMobPlugin adMob;
	public static AdMobPlugin ams = null;
	
	public static bool adsActive = false;
	public static bool setupAds = false;
	
	public int setupWidth = 0;
	
	void OnApplicationPause(bool paused) {
		setupAds = false;	
	}
	
	public static float AdHeight {
		get {
			if (!adsActive || ams == null || !ams.IsVisible()) {
				return 0;
			}
			
			// Portrait screens get taller bands. A 720x1280 screen is not under 1280, so it gets
			// 180.
			if (Screen.height > Screen.width) {
				if (Screen.height <= 480) {
					return 50;
				} else if (Screen.height < 1280) {
					return 90;
				} else {
					return 180;	
				}
			}
			
			if (Screen.height <= 320) {
				return 32;
			} else if (Screen.height < 960) {
				return 50;
			} else {
				return 100;		
			}
		}	
	}
	
	void Update () {
		
		AdRunner.ams = this.adMob;
		
		if (!setupAds) {
			setupWidth = Screen.width;
			setupAds = true;
			
			if (!Unlockables.Instance.NoAds) {
				adsActive = true;
				adMob.Reconfigure();
				adMob.Load();
			}
		} else if (setupWidth != Screen.width) {
			ClearAds();
			setupAds = false;
		}
	}
	
	public static void ClearAds() {
		adsActive = false;
		
		AdRunner ar = FindObjectOfType(typeof(AdRunner)) as AdRunner;
		ar.adMob.Hide();
	}
}
