// The game's ad events: an ad of a placement started through one ad network.
using System.Collections.Generic;

public class AdEvent
{
    public readonly AdPlacement placement;
    /// <summary>The provider's network that showed the ad; empty when no network had one.</summary>
    public readonly string network;

    public AdEvent(AdPlacement placement, string network)
    {
        this.placement = placement;
        this.network = network;
    }

    /// <summary>The analytics parameters of the event.</summary>
    public virtual Dictionary<string, string> asDictionary()
    {
        return new Dictionary<string, string>
        {
            { "Placement", placement.ToString() },
            { "Network", string.IsNullOrEmpty(network) ? "none" : network }
        };
    }
}
