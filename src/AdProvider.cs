// The game's ad providers' common part: an ad network, started with the id the game has for it
// (app or placement id; empty where the network is set up outside the code).
using System;

public abstract class AdProvider : IAdProvider
{
    readonly string network;

    protected AdProvider(string network, string appId)
    {
        this.network = network;
        AdNetwork.Start(network, appId);
    }

    public string Network { get { return network; } }

    public bool IsReady()
    {
        return AdNetwork.IsReady(network);
    }

    public void Show(AdPlacement placement, Action<AdService.V2PShowResult> onResult)
    {
        AdNetwork.Show(network, placement.ToString(),
            finished => onResult(finished ? AdService.V2PShowResult.Finished : AdService.V2PShowResult.Failed));
    }
}
