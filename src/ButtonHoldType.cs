// The phases of a press on a button, as RXExt.OnButtonHeldEventsAsObservable reports them.
public enum ButtonHoldType
{
    /// <summary>The finger went down on the button.</summary>
    Down,
    /// <summary>The finger stays down: repeated while the press lasts.</summary>
    Hold,
    /// <summary>The finger left the button.</summary>
    Up
}
