/*
 * Builds GameSettings by laying the cached "Settings" JSON over the defaults, and falls back to
 * the defaults if reading or parsing fails.
 */
using System;
using Zenject;
using UniRx;

public class GameSettingsFactory : IFactory<GameSettings>
{
	[Inject]
	private StringCache cache;

	public GameSettings Create()
	{
		return customizedSettings(new GameSettings());
	}

	public GameSettings customizedSettings(GameSettings defaultSettings) {
		return Customized(defaultSettings, cache);
	}

	public static GameSettings Customized(GameSettings defaultSettings, StringCache c)
    {
        // Any exception here, such as a missing entry or bad JSON, is swallowed.
        try {
            var simpleJSON = c.Get("Settings");
            var json = JSONObject.Create(simpleJSON);
            return GameSettings.JSONToSettings(json, defaultSettings);
        } catch (System.Exception) {
        }
        return defaultSettings;
    }

}
