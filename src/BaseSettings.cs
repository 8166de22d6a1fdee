/// <summary>
/// Base of the game's settings (GameSettings); a plain class built by its factory.
/// </summary>
public class BaseSettings
{
}
