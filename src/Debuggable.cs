// The game's log helpers: lines prefixed with the type of the object that writes them.
using UnityEngine;

public static class Debuggable
{
    public static void debug(this object context, string message)
    {
        Debug.Log(Prefix(context) + message);
    }

    /// <summary>Logs an error; the args are appended to the message.</summary>
    public static void error(object context, string message, params object[] args)
    {
        var details = args != null && args.Length > 0 ? " " + string.Join(", ", args) : string.Empty;
        Debug.LogError(Prefix(context) + message + details);
    }

    static string Prefix(object context) => context == null ? string.Empty : "[" + context.GetType().Name + "] ";
}
