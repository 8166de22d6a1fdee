// The host's input lines: tap, wait, away, show, popup, back, quit. Each returns what it prints.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Turns one text line into an action on the running game and a one-line reply. Execute picks the
/// verb from the first word. show and tap name their target as a dotted path that Resolve walks by
/// reflection: it starts at an active component or a Zenject service and goes through fields,
/// properties and list indexes. tap then either invokes the method the path ends on, with the
/// remaining words converted to its parameters, or sends pointer events to the UI object it
/// reaches. Verbs that change the game call PlayerLoop.RunFrame before replying, and any other
/// exception becomes an "error:" reply.
/// </summary>
public static class Commands
{
    /// <summary>Loads scene 0 and runs the first frames.</summary>
    public static void Boot()
    {
        SceneManager.LoadScene(0);
        PlayerLoop.RunFor(1f);
    }

    public static string Execute(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs of
        // it, so "tap  Shop.Buy   3" gives ["tap", "Shop.Buy", "3"].
        var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Words from the third on are tap's arguments: for "tap Shop.Buy 3 x" args is ["3", "x"],
        // and for a two-word line it is empty.
        var args = parts.Skip(2).ToArray();
        try
        {
            // A blank line leaves parts empty, so parts[0] throws inside the try and the reply is
            // an error, not "unknown command"; a missing second word makes parts[1] throw the same
            // way.
            switch (parts[0])
            {
                case "wait":
                    // Invariant culture makes "0.5" parse the same whatever the machine's locale.
                    PlayerLoop.RunFor(float.Parse(parts[1], CultureInfo.InvariantCulture));
                    return "waited " + parts[1] + " s";
                case "away":
                    PlayerLoop.Away(float.Parse(parts[1], CultureInfo.InvariantCulture));
                    PlayerLoop.RunFrame();
                    return "back after " + parts[1] + " s";
                case "tap":
                    var tapped = Tap(parts[1], args);
                    // The reply is built before the frame runs, so a returned value shows the
                    // state just after the call, not after the frame.
                    PlayerLoop.RunFrame();
                    return tapped;
                case "show":
                    return parts[1] + " = " + Show(Resolve(parts[1]).value);
                case "back":
                    Input.Release(KeyCode.Escape);
                    PlayerLoop.RunFrame();
                    return "pressed back";
                case "popup":
                    if (MNPopup.Showing == null) return "no popup on screen";
                    // The button name is every word after the verb, joined by single spaces, so
                    // "popup Not  now" presses "Not now".
                    var button = string.Join(" ", parts.Skip(1));
                    if (!MNPopup.Press(button)) return "the popup has no button " + button;
                    PlayerLoop.RunFrame();
                    return "pressed " + button;
                case "quit":
                    // As on a phone: the app goes to the background, then it is closed.
                    PlayerLoop.Pause(true);
                    Application.Quit();
                    return "quit";
                default:
                    return "unknown command: " + parts[0];
            }
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            // Calls made through MethodInfo.Invoke (tap on a method, and Service) wrap the thrown
            // exception in TargetInvocationException; one level is unwrapped so the reply carries
            // the game's own message.
            var error = e is TargetInvocationException t ? t.InnerException : e;
            Console.Error.WriteLine("[Host] " + error);
            return "error: " + error.Message;
        }
    }

    /// <summary>Type.member[.member|.index...]: the first active component of that type (or the service of that
    /// type), then its members.</summary>
    static (object owner, MemberInfo member, object value) Resolve(string path)
    {
        // Each dot starts a new step, as in "List[1].rows.0.label".
        var names = path.Split('.');
        // Type[N]: the Nth active component of that type (from 0), for a list of like items.
        var typeName = names[0].Split('[')[0];
        // For "Row[2]", the split on '[' and ']' gives ["Row", "2", ""], so nth is 2; without a
        // bracket nth is 0.
        int nth = names[0].Contains('[') ? int.Parse(names[0].Split('[', ']')[1]) : 0;
        // Matches the simple Name only, across every loaded assembly, so when two types share a
        // name the first one enumerated wins.
        var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.Name == typeName)
            ?? throw new ArgumentException("no type " + typeName);
        // Components come from FindObjectsOfType, which skips inactive objects; IsInstanceOfType
        // lets subclasses match, and ElementAtOrDefault gives null past the end. Any other type is
        // asked of the container, which can also give null.
        object current = typeof(Component).IsAssignableFrom(type)
            ? UnityEngine.Object.FindObjectsOfType<Component>().Where(type.IsInstanceOfType).ElementAtOrDefault(nth) : Service(type);
        if (current == null) throw new ArgumentException("no active " + names[0]);
        // owner tracks the object holding the last member, which Tap needs in order to invoke a
        // method on it.
        object owner = null;
        MemberInfo member = null;
        foreach (var name in names.Skip(1))
        {
            // A null reached mid-path fails naming the part before the next name, e.g. "Shop.cart
            // is empty" for Shop.cart.items when cart is null.
            owner = current ?? throw new ArgumentException(path.Substring(0, path.IndexOf("." + name)) + " is empty");
            // A numeric step indexes an IList (anything else throws InvalidCastException, reported
            // as an error) and clears member, so a path ending in an index is never invoked.
            if (int.TryParse(name, out var index)) { current = ((IList)current)[index]; member = null; continue; }
            // Takes public and non-public instance members of the type and its ancestors.
            // Reflection does not return private members declared in base classes, so
            // FindPrivateInBase covers those. For an overloaded method, the first one returned is
            // taken.
            member = current.GetType().GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                .FirstOrDefault() ?? FindPrivateInBase(current.GetType(), name) ?? throw new ArgumentException("no member " + name);
            // A method leaves current null, so it must be the last step; a further name fails at
            // the null check above.
            current = member is FieldInfo f ? f.GetValue(current) : member is PropertyInfo p ? p.GetValue(current) : null;
        }
        return (owner, member, current);
    }

    /// <summary>A service of the running scene's container (or the project's).</summary>
    public static object Service(Type type)
    {
        // The scene's container is used when a SceneContext is found, otherwise the project's.
        var context = (Context)UnityEngine.Object.FindObjectOfType<SceneContext>() ?? ProjectContext.Instance;
        // The type is known only at run time, so the generic TryResolve is built and invoked by
        // reflection; it gives null when nothing is bound.
        return typeof(DiContainer).GetMethod("TryResolve").MakeGenericMethod(type).Invoke(context.Container, null);
    }

    static MemberInfo FindPrivateInBase(Type t, string name)
    {
        // Walks from the type up through its bases with DeclaredOnly, so the nearest declaration
        // of the name wins.
        for (; t != null; t = t.BaseType)
        {
            var m = t.GetMember(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault();
            if (m != null) return m;
        }
        return null;
    }

    static Type[] SafeTypes(Assembly a)
    {
        // GetTypes throws when some types cannot load, but the exception still lists the loadable
        // ones (with nulls for the rest), so one broken assembly does not stop the lookup.
        try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
    }

    static string Tap(string path, string[] args)
    {
        var (owner, member, value) = Resolve(path);
        if (member is MethodInfo method)
        {
            var ps = method.GetParameters();
            // Words map to parameters by position and extra words are ignored. A missing word
            // takes the parameter's default, otherwise zero or false for value types and null for
            // the rest. For Buy(int count, bool gift = false), "tap Shop.Buy 3" passes [3, false].
            var converted = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType)
                : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            // Invoked on owner, the object holding the method, since value is null for a method.
            var result = method.Invoke(owner, converted);
            return "called " + path + (method.ReturnType == typeof(void) ? "" : " -> " + Show(result));
        }
        // InputField, Toggle and Button are Components, so their cases must come before the
        // Component case.
        switch (value)
        {
            case InputField input:
                // The field is touched before the interactable check, so a disabled field still
                // receives the pointer events but keeps its text.
                Touch(input.gameObject);
                if (!input.IsInteractable()) return path + " is not interactable";
                input.text = string.Join(" ", args);
                // Setting text does not raise onEndEdit, so it is invoked by hand with the new
                // text, as when editing finishes.
                input.onEndEdit.Invoke(input.text);
                return "typed '" + input.text + "' into " + path;
            case Toggle toggle:
                Touch(toggle.gameObject);
                // The state is read after the click events, so it shows any change they made.
                return path + " is " + (toggle.isOn ? "on" : "off");
            case Button button:
                // Checked before touching, so a disabled button receives no events.
                if (!button.IsInteractable()) return path + " is not interactable";
                Touch(button.gameObject);
                return "clicked " + path;
            case Component c:
                Touch(c.gameObject);
                return "touched " + path;
            case GameObject go:
                Touch(go);
                return "touched " + path;
            default:
                // Reached for null and for values that are neither components nor GameObjects,
                // such as numbers or strings.
                throw new ArgumentException(path + " is nothing to touch");
        }
    }

    /// <summary>What a finger on the object sends: pointer enter, down, up, click and exit.</summary>
    static void Touch(GameObject go)
    {
        // An inactive object, or one under an inactive parent, gets no events and the tap fails.
        if (!go.activeInHierarchy) throw new ArgumentException(go.name + " is not on screen");
        // Events go straight to go through ExecuteEvents.Execute, with no raycast, so the
        // screen-centre position only matters to handlers that read it; handlers on parent objects
        // are not reached.
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width / 2f, Screen.height / 2f), pointerEnter = go, pointerPress = go };
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
    }

    static object Convert(string arg, Type type)
    {
        // Strings pass through, and enum names parse ignoring case (numeric strings parse too).
        // The rest go through ChangeType with invariant culture, so "2.5" becomes 2.5f for a
        // float. A type that is not IConvertible throws, and the reply is an error.
        if (type == typeof(string)) return arg;
        if (type.IsEnum) return Enum.Parse(type, arg, true);
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        // Case order matters: Slider and Toggle come before Selectable, Text and Selectable before
        // Component, and string before IEnumerable, since a string is a sequence of chars.
        switch (value)
        {
            case null: return "null";
            case Text t: return "\"" + t.text + "\"";
            case GameObject go: return go.activeInHierarchy ? "active" : "inactive";
            case Slider s: return s.value.ToString(CultureInfo.InvariantCulture);
            case Toggle tg: return tg.isOn ? "on" : "off";
            case Selectable sel: return sel.gameObject.activeInHierarchy ? (sel.interactable ? "interactable" : "not interactable") : "inactive";
            case Component c: return c.gameObject.activeInHierarchy ? "active" : "inactive";
            case string s: return "\"" + s + "\"";
            // Collections are shown item by item through Show, so a list holding 1, 2 and "a"
            // prints [1, 2, "a"].
            case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]";
            default: return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
