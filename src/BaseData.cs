using UniRx;

/// <summary>
/// What every save holds besides the game's own state: identity, save bookkeeping, settings
/// toggles, session and review counters. BaseDataConverterImpl saves and loads these under "Base";
/// AdsInSession and CloudSyncConflict only live for the running game.
/// </summary>
public abstract class BaseData
{
    public string playerId = string.Empty;
    /// <summary>UTC ticks of the last save; 0 when there was none.</summary>
    public long LastSaved;
    public string LastSavedBy = string.Empty;
    /// <summary>The save layout's version; saves older than the first versioned one read as 0.</summary>
    public int dataVersion;

    public BoolReactiveProperty SoundsOn = new BoolReactiveProperty(true);
    public BoolReactiveProperty MusicOn = new BoolReactiveProperty(true);
    public string Language = string.Empty;

    public ReactiveProperty<string> FBId = new ReactiveProperty<string>(string.Empty);
    public BoolReactiveProperty NotificationDecision = new BoolReactiveProperty(false);

    /// <summary>UTC ticks of the first start; 0 until it is known.</summary>
    public long InstallTime;
    public LongReactiveProperty LastSessionStart = new LongReactiveProperty(0);
    public IntReactiveProperty SessionNumber = new IntReactiveProperty(0);
    public IntReactiveProperty DaysRetained = new IntReactiveProperty(0);
    /// <summary>Play time summed over the sessions that have ended.</summary>
    public long TicksPlayed;

    public BoolReactiveProperty HasReviewed = new BoolReactiveProperty(false);
    public ReactiveProperty<string> ReviewState = new ReactiveProperty<string>(ReviewAppService.NOT_ASKED);

    public IntReactiveProperty PurchasesMade = new IntReactiveProperty(0);
    public IntReactiveProperty AdsInSession = new IntReactiveProperty(0);
    public IntReactiveProperty AdsInLifetime = new IntReactiveProperty(0);

    public BoolReactiveProperty CloudSyncConflict = new BoolReactiveProperty(false);

    protected BaseData(long nowUtcTicks)
    {
        InstallTime = nowUtcTicks;
        LastSessionStart.Value = nowUtcTicks;
    }
}
