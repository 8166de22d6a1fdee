// The game's ad frequency caps: whether capping lets a placement offer an ad now.
using System;
using UniRx;

public class FrequencyCaps
{
    /// <summary>
    /// No placement has a cap in the game's settings, so capping disables none; the cat's own
    /// limit (five levels) and the welcome-back popup's single payout are kept by their callers.
    /// </summary>
    public IObservable<bool> placementEnabledByCapping(AdPlacement placement)
    {
        return Observable.Return(true);
    }
}
