using UnityEngine;
using Zenject;

/// <summary>
/// The scene's Facebook buttons: logging in, and inviting friends once logged in.
/// </summary>
public class FacebookManager : MonoBehaviour
{
    public const string APP_REQUEST_MESSAGE_KEY = "CODE.Facebook.AppRequest.Message";
    public const string APP_REQUEST_TITLE_KEY = "CODE.Facebook.AppRequest.Title";

    [Inject] private FacebookService facebook;
    [Inject] private LocalizationService loc;

    /// <summary>
    /// source names the button the login came from.
    /// </summary>
    public void Login(string source)
    {
        facebook.Login(source);
    }

    /// <summary>
    /// Opens the friend selector with the invite text.
    /// </summary>
    public void Apprequest()
    {
        facebook.SendAppRequestFriendSelector(loc.Text(APP_REQUEST_MESSAGE_KEY), loc.Text(APP_REQUEST_TITLE_KEY));
    }
}
