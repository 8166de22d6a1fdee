// The game's ad results: how an ad of a placement ended.
using System.Collections.Generic;

public class AdResult : AdEvent
{
    public readonly AdService.V2PShowResult result;

    public AdResult(AdPlacement placement, string network, AdService.V2PShowResult result) : base(placement, network)
    {
        this.result = result;
    }

    public override Dictionary<string, string> asDictionary()
    {
        var dict = base.asDictionary();
        dict.Add("Result", result.ToString());
        return dict;
    }
}
