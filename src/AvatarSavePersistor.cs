/// <summary>
/// The version stamped on every avatar the game writes (Avatar.ToJSON, Avatar.ToUrlParameterString).
/// Readers accept avatars up to 14; this is GameSettings.AVATAR_VERSION, 14.
/// </summary>
public static class AvatarSavePersistor
{
    public const long AVATAR_SAVE_VERSION = GameSettings.AVATAR_VERSION;
}
