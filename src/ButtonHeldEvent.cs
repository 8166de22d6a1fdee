// One phase of a press on a button, with the amount it is worth (see RXExt.OnButtonHeldEventsAsObservable).
public struct ButtonHeldEvent
{
    public readonly ButtonHoldType Type;
    /// <summary>1 for Down, the hold curve's amount for Hold, 0 for Up.</summary>
    public readonly long Amount;

    public ButtonHeldEvent(ButtonHoldType type, long amount)
    {
        Type = type;
        Amount = amount;
    }

    public bool isDownOrHold() => Type == ButtonHoldType.Down || Type == ButtonHoldType.Hold;
}
