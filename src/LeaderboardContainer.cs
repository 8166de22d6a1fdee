/*
 * Builds one leaderboard entry. Setup looks the id up in the platform service's player table and
 * shows that player's display name. It then spawns a female or male NPC as a child, scales and
 * places it, and passes it the avatar, tint and animations. Nonzero sorting settings are copied
 * onto both the NPC's mesh renderer and its sorting group.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;

public class LeaderboardContainer : MonoBehaviour
{
    [Inject]
    private GameInstantiator instantiator;
    [Inject]
    private SocialPlatformService platformService;

    [SerializeField]
    private string introAnimation;
    [SerializeField]
    private string loopAnimation;

    [SerializeField]
    private string sortingLayerName;
    [SerializeField]
    private int sortingOrder;

    [SerializeField]
    private GameObject femaleNpcPrefab;
    [SerializeField]
    private GameObject maleNpcPrefab;
    [SerializeField]
    private Text playerNameText;

    [SerializeField]
    private Color tint = Color.clear;
    /// <summary>
    /// The NPC uses a 90x scale on x and y so it fits the UI container, and a z of 1 keeps its
    /// depth unchanged.
    /// </summary>
    private Vector3 scale = new Vector3(90f, 90f, 1f);
    private Vector3 position = new Vector3(0, -350, 0);

    private string playerID;
    private Avatar avatar;

    public void Setup(string lbID)
    {
        playerID = lbID;
        avatar = platformService.AvailablePlayers[playerID].avatar;
        playerNameText.text = avatar.DisplayName.Value;
        // Any gender other than FEMALE falls back to the male prefab.
        var prefab = avatar.gender == Avatar.Gender.FEMALE 
            ? femaleNpcPrefab 
            : maleNpcPrefab;
        var npc = instantiator.Instantiate(prefab);
        // Passing false keeps the prefab's local transform, so the scale and position set below
        // are relative to this container.
        npc.transform.SetParent(transform, false);
        // Only the NPC's root object moves to the UI layer, because setting a layer does not
        // change the layers of its children.
        npc.layer = LayerMask.NameToLayer("UI");
        npc.transform.localScale = scale;
        npc.transform.localPosition = position;
        
        var controller = npc.GetComponent<OtherAvatarController>();
        controller.SetAvatar(avatar, true, false, tint);
        controller.SetIntroAndLoopAnimations(introAnimation, loopAnimation);

        var skeletonRenderer = npc.GetComponent<MeshRenderer>();
        var sortingGroup = npc.GetComponent<SortingGroup>();
        if (sortingLayerName != null)
        {
            skeletonRenderer.sortingLayerName = sortingLayerName;
            sortingGroup.sortingLayerName = sortingLayerName;
        }
        // A sortingOrder of 0 means no override, so this code cannot force order 0 onto the
        // prefab.
        if (sortingOrder != 0)
        {
            skeletonRenderer.sortingOrder = sortingOrder;
            sortingGroup.sortingOrder = sortingOrder;
        }

        var skeleton = npc.GetComponent<SkeletonAnimation>();
    }
}
