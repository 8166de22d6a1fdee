using UnityEngine;

/// <summary>
/// Holds a native popup on an object that outlives scene loads, so the popup and its callbacks
/// stay referenced while it is on screen.
/// </summary>
public class NativeMessageHolder : MonoBehaviour
{
    public MNPopup msg;
}
