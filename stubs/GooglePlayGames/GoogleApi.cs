// Stand-in for the Google Play services Java bindings (Com.Google.Android.Gms...) that the game's
// declarations in src/GameTypes.cs name: types only, nothing calls them.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }

    public class PendingResult<R> { }

    public class GoogleApiClient { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }

    public class Stats_LoadPlayerStatsResultObject { }
}
