/*
 * Rotates through the promoted app codes from settings and publishes the current one in ChangeApp.
 * It advances on a timer started at injection and whenever a button calls it.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

public class XPromoService {
    [Inject] private GameService game;
    [Inject(Id = "Root")] private GameObject root;
    public ReactiveProperty<string> ChangeApp = new ReactiveProperty<string>(string.Empty);
     
    int m_appIndex = -1;

    [Inject] void Init() {
    	SetNextXPromoApp();

    	Observable.Interval(TimeSpan.FromSeconds(this.game.settings.XPromoDuration))
    	.Subscribe((_count) => {
            this.SetNextXPromoApp();
        }).AddTo(root);
    }

    public void SetNextXPromoApp() {
        List<string> xpromoApps = this.game.settings.XPromotedApps;
        if (xpromoApps.Count > 0) {
            // The index wraps with modulo, and starting at -1 makes the first call pick 0. An
            // empty list publishes an empty string.
            this.m_appIndex = (this.m_appIndex + 1) % xpromoApps.Count;
            this.ChangeApp.Value = xpromoApps[this.m_appIndex];
        } else {
            this.ChangeApp.Value = string.Empty;
        }
    }
}
