/*
 * Shows one leaderboard avatar popup at a time: each SetupForAvatar call calls DestroyAndNotify on
 * the popup it made before, then creates a fresh one from the prefab and passes the avatar id to
 * that popup's LeaderboardContainer.
 */
using UnityEngine;
using Zenject;

public class LeaderboardAvatarPopupManager : MonoBehaviour
{
    [Inject]
    private GameInstantiator instantiator;

    [SerializeField]
    private GameObject avatarPopupControllerPrefab;

    [SerializeField]
    private Transform avatarPopupControllerNode;

    private GameObject currentAvatar;

    public void SetupForAvatar(string avatarId)
    {
        if (currentAvatar != null)
        {
            currentAvatar.gameObject.DestroyAndNotify();
        }
        currentAvatar = instantiator.Instantiate(avatarPopupControllerPrefab);
        currentAvatar.transform.SetParent(avatarPopupControllerNode, false);
        // Moving the popup to first sibling makes it draw behind the node's other children.
        currentAvatar.transform.SetAsFirstSibling();
        var avatarContainer = currentAvatar.GetComponent<LeaderboardContainer>();
        avatarContainer.Setup(avatarId);
    }
}
