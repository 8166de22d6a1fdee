/// <summary>
/// Implements IGameParser and adds no members or state of its own.
/// </summary>
public class GameParser : IGameParser
{
}
