/*
 * Sends named events with string parameters to Firebase Analytics and Facebook app events, each
 * behind its own switch, and echoes them to the debug log in debug builds. Initialize also adds
 * one to the stored purchase count for each validated in-app purchase.
 */
using Firebase.Analytics;
using UniRx;
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using System;
using System.Linq;

public class AnalyticsService : IInitializable  {

	[Inject] private GameAnalyticsParameters globalParameters;
    [Inject] private BaseData baseData;
        [Inject] private GameSettings settings;
	[Inject] private IAPService IAPs;
    [Inject(Id = "Root")] private GameObject root;

	public void Initialize() {
		// The subscription is tied to the root object and is disposed when root is destroyed.
		this.IAPs.IAPValidated
			.Subscribe(iapValidated => {
				logPurchaseEvent(iapValidated);
				
			}).AddTo(root);
	}

	private void logPurchaseEvent(IAPTransactionState iapValidated) {
		baseData.PurchasesMade.Value += 1;
	}

	public void trackEvent(string key, Dictionary<string, string> parameters = null, string FB_key = "", float FBParam = 0.0f) {
		if (parameters == null) {
			parameters = new Dictionary<string, string>();
		}
		globalParameters.AddFirebaseParameters(parameters);

		if (settings.FirebaseAnalyticsEnabled) {
			// More than 25 parameters only logs an error; toFirebaseParameters then sends the
			// first 25 in the dictionary's enumeration order.
			if (parameters.Count > 25) {
				Debug.LogError("Too many parameters for firebase: " + string.Join(",", parameters.Keys.ToArray()));
			}
			FirebaseAnalytics.LogEvent(key, toFirebaseParameters(parameters));
		}

		if (Facebook.Unity.FB.IsInitialized) {
			// The values are copied into a new dictionary, so the Facebook-only extras never reach
			// the Firebase parameters or the debug log.
			var FB_parameters = parameters.ToDictionary(p => p.Key, p => p.Value as object);
			globalParameters.AddFacebookParameters(FB_parameters);

			if (FB_parameters.Count > 25) {
				Debug.LogError("Too many parameter for Facebook analytics " + string.Join(",", FB_parameters.Keys.ToArray()));
			}
			// FB_key replaces the event name only when it is non-empty, and FBParam is passed as
			// the value to sum.
			Facebook.Unity.FB.LogAppEvent(
				string.IsNullOrEmpty(FB_key)?key:FB_key,
				FBParam,
				FB_parameters.Take(25).ToDictionary(kv => kv.Key, kv => kv.Value)
			);
		}

		if (settings.DebugBuild) {
			logEvent(key, parameters);
		}
	}

	Parameter[] toFirebaseParameters(Dictionary<string, string> dict) {
		return dict
			.Take(25) // Max 25 params
			.Select(kv => new Parameter(kv.Key, kv.Value))
			.ToArray();
	}

	public void logEvent(string key, Dictionary<string, string> parameters) {
		var val = key;
		foreach (var kv in parameters) {
			val += "[" + kv.Key + "=" + kv.Value + "]";
		}
		Debuggable.debug (this, " --- TRACK EVENT: " + val);
	}

}
