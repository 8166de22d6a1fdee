/*
 * Opens the game's Facebook page in the Facebook app when it is installed, and otherwise opens the
 * page link from settings.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class XPromoManager : MonoBehaviour {
	[Inject] private GameService game;
	
	public void GotoFBPage() {
		var pageID = "fb://page/100000000000000";
		if (FBAppStatusPlugin.FBAppStatus.isFBAppInstalled()) { 
			XPromoPlugin.openURL(pageID);
		} else {
			XPromoPlugin.openURL(this.game.settings.FacebookPage);
		}
	}
}
