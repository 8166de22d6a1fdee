using System.Linq;
using UnityEngine;

/*
 * An avatar shown in a list (leaderboard rows, goal cards, the Fametube profile): it loops a
 * generic idle and does its Spine work only while it is not scrolled above MaxRenderY.
 * */
public class LeaderboardAvatarController : AbstractAvatarController
{
	public const string LEADERBOARD_IDLE_PREFIX = "Generic_Idle";

	/// <summary>
	/// The mask drawn over the inside of the head; sorted just below the avatar.
	/// </summary>
	public MeshRenderer ClearMaskObject;

	/// <summary>
	/// World height above which the avatar is out of its list's view and is neither animated nor
	/// rebuilt.
	/// </summary>
	public float MaxRenderY = float.MaxValue;

	public void SetAvatar(Avatar avatar)
	{
		BindToAvatar(avatar);
	}

	/// <summary>
	/// Replaces the prefab's default animation by a generic idle that loops for good, started at a
	/// random point so the avatars of a list do not move together.
	/// </summary>
	public void SetupLeaderboardAnimations()
	{
		var idles = animationController.AnimationClipNames.Where(a => a.StartsWith(LEADERBOARD_IDLE_PREFIX)).ToList();
		if (idles.Count == 0)
		{
			return;
		}
		animationController.PlayClip(idles[Random.Range(0, idles.Count)], int.MaxValue, Random.Range(0f, 1f), true);
	}

	void Update()
	{
		skeletonAnimation.enabled = transform.position.y <= MaxRenderY;
	}
}
