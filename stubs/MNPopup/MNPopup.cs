// Stand-in for the native popup plugin's MNPopup (a native Android dialog): a shown popup is printed
// with its buttons to standard output; the host presses one (Press).
using System;
using System.Collections.Generic;
using System.Linq;

public class MNPopup
{
    static readonly List<MNPopup> shown = new List<MNPopup>();

    readonly string title;
    readonly string message;
    readonly List<KeyValuePair<string, Action>> actions = new List<KeyValuePair<string, Action>>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    /// <summary>The popup on screen (the last one shown), null when none.</summary>
    public static MNPopup Showing => shown.LastOrDefault();

    public void AddAction(string title, Action action) => actions.Add(new KeyValuePair<string, Action>(title, action));

    /// <summary>Nothing dismisses a popup here: it closes only through its buttons.</summary>
    public void AddDismissListener(Action listener) { }

    public void Show()
    {
        shown.Add(this);
        Console.WriteLine("[Popup] " + this);
    }

    public override string ToString() =>
        title + ": " + message + string.Concat(actions.Select(a => " [" + a.Key + "]"));

    /// <summary>The user presses that button (title, case ignored) of the popup on screen: it closes and
    /// the button's action runs. False when there is no popup or no such button.</summary>
    public static bool Press(string buttonTitle)
    {
        var popup = Showing;
        int index = popup?.actions.FindIndex(a => string.Equals(a.Key, buttonTitle, StringComparison.OrdinalIgnoreCase)) ?? -1;
        if (index < 0) return false;
        shown.Remove(popup);
        popup.actions[index].Value?.Invoke();
        return true;
    }
}
