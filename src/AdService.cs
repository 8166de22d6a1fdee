// The game's rewarded ads: shows an ad of a placement through the first ad network that has one
// ready, and tells how it went.
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class AdService
{
    /// <summary>
    /// How showing an ad ended: watched to the end, failed, or not shown because no network had
    /// an ad ready.
    /// </summary>
    public enum V2PShowResult
    {
        Finished, Failed, NotReady
    }

    // The providers in the order they are asked for a ready ad: the order of their bindings.
    [Inject] UnityAdProvider unityAds;
    [Inject] AdColonyProvider adColony;
    [Inject] AppLovinProvider appLovin;
    [Inject] ChartboostDirectProvider chartboostDirect;
    [Inject] ChartboostXPromoProvider chartboostXPromo;
    [Inject] ChartboostProvider chartboost;
    [Inject] VungleAdProvider vungle;
    [Inject] FacebookProvider facebook;

    [Inject] UIState uiState;
    [Inject] BaseData baseData;
    [Inject(Id = "Root")] GameObject root;

    /// <summary>True while some network has an ad ready.</summary>
    public ReactiveProperty<bool> AdReady = new ReactiveProperty<bool>(false);
    /// <summary>The last ad's result, null before the first; its subscribers skip the stored one.</summary>
    public ReactiveProperty<AdResult> AdResults = new ReactiveProperty<AdResult>();
    public Subject<AdEvent> AdStarted = new Subject<AdEvent>();
    public Subject<AdResult> AdsWatched = new Subject<AdResult>();
    public Subject<AdResult> AdsFailed = new Subject<AdResult>();

    List<IAdProvider> providers;

    [Inject]
    void Init()
    {
        providers = new List<IAdProvider> { unityAds, adColony, appLovin, chartboostDirect, chartboostXPromo, chartboost, vungle, facebook };

        // The networks load ads on their own; their readiness is looked at every frame.
        AdReady.Value = AnyReady();
        Observable.EveryUpdate()
            .Subscribe(_ => AdReady.Value = AnyReady())
            .AddTo(root);
    }

    bool AnyReady()
    {
        return providers.Any(p => p.IsReady());
    }

    public void ShowAd(AdPlacement placement)
    {
        IAdProvider provider = providers.FirstOrDefault(p => p.IsReady());
        if (provider == null)
        {
            Report(new AdResult(placement, string.Empty, V2PShowResult.NotReady));
            return;
        }

        AdStarted.OnNext(new AdEvent(placement, provider.Network));
        provider.Show(placement, result => Report(new AdResult(placement, provider.Network, result)));
    }

    void Report(AdResult ad)
    {
        if (ad.result == V2PShowResult.Finished)
        {
            // Counted before the event, so the analytics of this ad already include it.
            baseData.AdsInSession.Value++;
            baseData.AdsInLifetime.Value++;
            AdsWatched.OnNext(ad);
        }
        else
        {
            AdsFailed.OnNext(ad);
            uiState.FailedAds.OnNext(ad.result);
        }

        AdResults.Value = ad;
    }
}
