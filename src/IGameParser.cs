/// <summary>
/// Declares no members, so any type, such as GameParser, can implement it.
/// </summary>
public interface IGameParser
{
}
