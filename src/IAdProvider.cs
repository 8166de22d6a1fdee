// The game's ad providers: one ad network that AdService can show a rewarded ad through.
using System;

public interface IAdProvider
{
    /// <summary>The network's name, for analytics.</summary>
    string Network { get; }

    /// <summary>Whether the network has an ad loaded and ready to show now.</summary>
    bool IsReady();

    /// <summary>Shows the network's ad for that placement; onResult gets how it ended, once.</summary>
    void Show(AdPlacement placement, Action<AdService.V2PShowResult> onResult);
}
