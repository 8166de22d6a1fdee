/// <summary>
/// The version stamped on every avatar the game writes (Avatar.ToJSON, Avatar.ToUrlParameterString).
/// Readers accept avatars up to 14, so this is 14.
/// </summary>
public static class AvatarSavePersistor
{
    public const int AVATAR_SAVE_VERSION = 14;
}
