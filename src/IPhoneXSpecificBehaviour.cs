using UnityEngine;

/// <summary>
/// Base of behaviours that change when the game runs on an iPhone X (an iPhone whose screen is
/// taller than 2:1, with the notch); Setup is told once, when the object wakes.
/// </summary>
public abstract class IPhoneXSpecificBehaviour : MonoBehaviour
{
    public const float IPHONE_X_MIN_ASPECT = 2.1f;

    protected virtual void Awake()
    {
        Setup(IsPhoneX());
    }

    protected abstract void Setup(bool isPhoneX);

    public static bool IsPhoneX()
    {
        float longSide = Mathf.Max(Screen.width, Screen.height);
        float shortSide = Mathf.Min(Screen.width, Screen.height);
        return Application.platform == RuntimePlatform.IPhonePlayer && longSide / shortSide >= IPHONE_X_MIN_ASPECT;
    }
}
