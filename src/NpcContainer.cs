/*
 * Shows one fixed avatar at this object's transform when the scene starts. The avatar is the
 * player's own when npcName is "self" in any letter case, and otherwise is built from the NPC data
 * stored under npcName. The serialized fields supply the render options for GetNpcAvatar. The
 * Spine skeleton is then updated once, with zero time, so its pose and mesh are applied at once
 * rather than on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/*
 * This script defines an avatar that is shown to the player but is not
 * (immediately) editable. These Avatars are configured using TSV resources.
 * */
public class NpcContainer : MonoBehaviour
{
	[Inject]
	private PlayerData player;

	[Inject]
	private AvatarAssetManager avatarAssetManager;

	[SerializeField]
	private bool uiNpc;

	[SerializeField]
	private string npcName;

	[SerializeField]
	private string introAnimation;

	[SerializeField]
	private string loopAnimation;

	[SerializeField]
	private string sortingLayerName;

	[SerializeField]
	private int sortingOrder;

	[SerializeField]
	private Color tint = Color.clear;

	public const string NPC_SELF = "self";

	private Avatar avatar;
	private OtherAvatarController npcController;

	private void Start()
	{
		avatar = npcName.ToLowerInvariant() == NpcContainer.NPC_SELF ?
			player.Avatar : NpcParser.NpcToAvatar (avatarAssetManager.Npcs[npcName]);

		npcController = avatarAssetManager.GetNpcAvatar(
			 avatar,
			uiNpc,
			sortingLayerName,
			sortingOrder,
			transform,
			introAnimation,
			loopAnimation,
			tint
		);

		var skeletonAnimation = npcController.gameObject.GetComponent<Spine.Unity.SkeletonAnimation> ();

		skeletonAnimation.Update (0);
		skeletonAnimation.LateUpdate ();
	}

	/// <summary>
	/// Only changes the stored value, so an avatar that Start has already created keeps its order.
	/// </summary>
	public void SetSortingOrder(int sortingOrder) {
		this.sortingOrder = sortingOrder;
	}

	private Npc AvatarToNpc(Avatar avatar)
	{
		return new Npc (avatar.DisplayName.Value, avatar.gender, avatar.skinColor.Value, avatar.eyeColor.Value, new Dictionary<EquippableItemType, string> (avatar.EquippedItems), avatar.voiceStyle);
	}
}
