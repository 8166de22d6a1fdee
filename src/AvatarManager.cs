/*
 * Builds and swaps the player avatar, lends out boss avatars from per-gender pools, creates NPC
 * avatars and drives the boss-fight scene transitions. Start syncs the gender toggles, creates the
 * two pools and instantiates the player avatar. It then wires a chain: at boss init a boss is
 * created, the chain waits for the boss stage to end, plays the exit animator states, waits until
 * no menu is open and returns the boss to its pool. Boss and NPC avatars draw sorting orders from
 * the shared friendOrder counter.
 */
using System;
using System.Linq;
using Spine;
using Spine.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;

public class AvatarManager : MonoBehaviour
{
	[Inject]
	GameInstantiator gameInstantiator;
	[Inject]
	PlayerData player;
	
	[Inject]
	TappingService tappingService;
	[Inject]
	BossRunner bossRunner;
	[Inject]
	LevelRunner levelRunner;
	[Inject]
	UIState uiState;
	[Inject]
	SocialPlatformService socialPlatformService;
	[Inject]
	AvatarAssetManager avatarAssetManager;
	
	[SerializeField]
	GameObject playerAvatarPrefabFemale;
	[SerializeField]
	GameObject playerAvatarPrefabMale;

	[SerializeField]
	GameObject bossAvatarPrefabFemale;
	[SerializeField]
	GameObject bossAvatarPrefabMale;

	[SerializeField]
	GameObject avatarBossFxPrefab;

	[SerializeField]
	Transform playerContainer;
	[SerializeField]
	Transform bossContainer;

	[SerializeField]
	Animator sceneContentAnimator;

	[SerializeField]
	AnimationCurve tapToAnimationIntensityCurve;

	[SerializeField]
	Toggle FemaleToggle;
	[SerializeField]
	Toggle MaleToggle;

	PlayerAvatarController playerAvatarController;
	GameObject playerBgFx;
	GameObject bossBgFx;
	
	GameObjectPool<BossAvatarController> FemaleBossPool;
	GameObjectPool<BossAvatarController> MaleBossPool;

	/// <summary>
	/// Wraps within 0..9999; the first order handed out is 1001.
	/// </summary>
	int friendOrder = 1000;
	
	public void Start()
	{
		// Toggles reflect the saved gender before any clicks are handled.
		FemaleToggle.isOn = player.Avatar.gender == Avatar.Gender.FEMALE;
		MaleToggle.isOn = player.Avatar.gender == Avatar.Gender.MALE;

		FemaleBossPool = new GameObjectPool<BossAvatarController>(bossAvatarPrefabFemale, 2, gameInstantiator, transform);
		MaleBossPool = new GameObjectPool<BossAvatarController>(bossAvatarPrefabMale, 2, gameInstantiator, transform);
		
		InitializeAvatar(player.Avatar.gender);
		
		// Each BOSS_LEVEL_INIT creates a boss, then waits for the first of a completed boss stage,
		// BOSS_LEVEL_FAILED or CORE_STAGE_ACTIVE.
		uiState.LevelState
			.Where(ls => ls == UILevelState.BOSS_LEVEL_INIT)
			.Select(ld => BossFightInitStage1(levelRunner.CurrentData.Value.Level))
			.SelectMany(boss => Observable.Merge(levelRunner.CompletedStage.Where(cs => cs.Type == LevelType.boss).Select(_ => true),
			                                     uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_FAILED || l == UILevelState.CORE_STAGE_ACTIVE).Select(_ => true))
			               .Take(1)
			               .Do(_ => {
			                       sceneContentAnimator.SetBool("BossFightActive", false);
			                       // The exit trigger is skipped when the player has already left
			                       // the boss fight.
			                       if (!levelRunner.LeftBossFight.Value)
			                       {
			                       	sceneContentAnimator.SetTrigger("SceneExitBossfight");
			                       }
			                   })
			               .Select(_ => boss))
			.SelectMany(boss => uiState.MenuOpen.Where(m => m == Menu.None).Take(1).Select(_ => boss))
			.Subscribe(boss => {
			               // Runs only after the menu state returns to None, so the boss stays
			               // visible while a result menu is open.
			               DisposeBoss(boss);
			           })
			.AddTo(this);

		// Acts only when the clicked toggle ends up on; re-clicking the active gender does nothing
		// further because SetAvatarGender ignores an unchanged gender.
		FemaleToggle.OnPointerClickAsObservable().Where(_ => FemaleToggle.isOn == true).Subscribe(_ => SetAvatarGender(Avatar.Gender.FEMALE)).AddTo(this);
		MaleToggle.OnPointerClickAsObservable().Where(_ => MaleToggle.isOn == true).Subscribe(_ => SetAvatarGender(Avatar.Gender.MALE)).AddTo(this);
	}

	public void SetAvatarGender(Avatar.Gender gender)
	{
		// Switching gender resets eye colour to that gender's default and clears all equipped
		// items.
		if (player.Avatar.gender != gender)
		{
			player.Avatar.eyeColor.Value = Avatar.DefaultEyeColor(gender);
			InitializeAvatar(gender, true);
		}
	}

	public void BrowseHairStylesUI(bool forward)
	{
		playerAvatarController.NextHairStyle(forward);
	}

	public void BrowseEyeColorsUI(bool forward)
	{
		playerAvatarController.NextEyeColor(forward);
	}

	public void BrowseSkinColorsUI(bool forward)
	{
		playerAvatarController.NextSkinColor(forward);
	}

	public void CharacterCreationTap()
	{
	}

	void InitializeAvatar(Avatar.Gender gender, bool clearItems = false)
	{
		if (playerAvatarController != null)
		{
			// Only one player avatar exists at a time; the previous one is disposed before the
			// replacement is built.
			playerAvatarController.gameObject.DestroyAndNotify();
		}

		player.Avatar.gender = gender;

		if (clearItems)
		{
			player.Avatar.EquippedItems.Clear();
		}
		
		// The prefab is chosen from the gender just stored, and SetParent(..., false) keeps the
		// prefab's local transform.
		playerAvatarController = player.Avatar.gender == Avatar.Gender.FEMALE ? gameInstantiator.Instantiate(playerAvatarPrefabFemale).GetComponent<PlayerAvatarController>() : gameInstantiator.Instantiate(playerAvatarPrefabMale).GetComponent<PlayerAvatarController>();
		playerAvatarController.transform.SetParent(playerContainer, false);
		playerAvatarController.SetTapToAnimationIntensityCurve(tapToAnimationIntensityCurve);
	}

	public void TriggerPlayerAvatarClip(string clip, bool loop = false)
	{
		playerAvatarController.TriggerTutorialClip(clip, loop);
	}

	/*
	 * This is similar to other avatar creation, but:
	 * - Does not add to the npc avatar repository.
	 */
	public OtherAvatarController CreateSuperstarAvatar(bool useStencil = false, Color? tint = null, int bgLayerNumber = 1)
	{
		var character = socialPlatformService.GetSuperstarAvatar();
		return CreateOtherAvatar(true, useStencil, character, tint, bgLayerNumber);
	}

	public OtherAvatarController CreateOtherAvatar(bool superstar, bool useStencil, Avatar avatar, Color? tint = null, int bgLayerNumber = 1)
	{
		// Superstar avatars get no background layer; others use a numbered layer, e.g.
		// bgLayerNumber 2 gives "bgCharacters2".
		var bgLayer = superstar ? null : "bgCharacters" + bgLayerNumber;
		var sortingOrder = NextFriendSortingOrder();
		
		var boss = avatarAssetManager.GetNpcAvatar(avatar, false, bgLayer, sortingOrder, bossContainer, null, null, tint);
		boss.SetAvatar(avatar, useStencil, superstar, tint);
		boss.gameObject.transform.SetParent(bossContainer, false);
		
		return boss;
	}

	public void DisposeAvatar(OtherAvatarController avatar)
	{
		avatarAssetManager.ReleaseAvatar(avatar);
	}

	public void RandomizePlayerAvatar()
	{
		if (playerAvatarController.avatar != null)
		{
			playerAvatarController.RandomizeAvatar(false);
		}
	}

	public BossAvatarController CreateBossAvatar(Avatar character, Transform parent)
	{
		// The pool follows the avatar's gender; DisposeBoss picks the pool the same way, so the
		// gender must not change while the boss is out.
		var pool = character.gender == Avatar.Gender.FEMALE ? FemaleBossPool : MaleBossPool;
		var bossController = pool.GetInstance();
		bossController.SetAvatar(character);
		bossController.SetTapToAnimationIntensityCurve(tapToAnimationIntensityCurve);
		bossController.transform.SetParent(parent, false);
		
		// Hack to calculate mesh bounds.
		var skeletonAnimation = bossController.gameObject.GetComponent<SkeletonAnimation>();
		// An empty animation, a zero-time Update and LateUpdate force the skeleton pose and mesh
		// to be built now rather than on the next frame.
		skeletonAnimation.AnimationState.SetEmptyAnimation(0, 0);
		skeletonAnimation.Update(0);
		skeletonAnimation.LateUpdate();

		var meshRenderer = bossController.gameObject.GetComponent<MeshRenderer>();
		var sortingGroup = bossController.gameObject.GetComponent<SortingGroup>();
		// Renderer and SortingGroup share one order so the whole boss sorts as a unit.
		var nextOrder = NextFriendSortingOrder();
		meshRenderer.sortingOrder = nextOrder;
		sortingGroup.sortingOrder = nextOrder;
		return bossController;
	}

	void DisposeBoss(BossAvatarController boss)
	{
		// Slot items are cleared before pooling so a reused instance starts without the previous
		// boss's items.
		avatarAssetManager.ClearAllSlotItems(boss.GetRenderer());
		var pool = boss.avatar.gender == Avatar.Gender.FEMALE ? FemaleBossPool : MaleBossPool;
		pool.ReleaseInstance(boss);
	}

	public int NextFriendSortingOrder()
	{
		// For example, 9999 becomes 0.
		friendOrder = (friendOrder + 1) % 10000;
		return friendOrder;
	}

	/// <summary>
	/// Stage one starts the scene transition and the boss; stage two adds background effects two
	/// seconds later.
	/// </summary>
	BossAvatarController BossFightInitStage1(long level)
	{
		sceneContentAnimator.SetBool("BossFightActive", true);
		sceneContentAnimator.SetTrigger("SceneEnterBossfight");
		
		var enemy = bossRunner.LevelBosses[level];
		var boss = CreateBossAvatar(enemy.avatar, bossContainer);
		boss.gameObject.transform.SetParent(bossContainer, false);
		boss.StartBossFight(player.Location.Value);

		// AddTo(this) cancels stage two if this manager is destroyed first.
		Observable.Timer(TimeSpan.FromSeconds(2.0f)).Subscribe(_ => BossFightInitStage2(boss)).AddTo(this);
		return boss;
	}

	void BossFightInitStage2(BossAvatarController boss)
	{
		playerBgFx = CreateBgFx(playerContainer);
		var playerMeshRenderer = playerBgFx.GetComponent<MeshRenderer>();
		playerMeshRenderer.sortingLayerName = "bgAvatarBossfight";
		// The SortingGroup takes the same layer as the mesh so the whole effect sorts on that
		// layer.
		playerBgFx.GetComponent<SortingGroup>().sortingLayerName = playerMeshRenderer.sortingLayerName;

		bossBgFx = CreateBgFx(bossContainer);
		var bossMeshRenderer = bossBgFx.GetComponent<MeshRenderer>();
		bossMeshRenderer.sortingLayerName = "bgFriendBossfight";
		bossBgFx.GetComponent<SortingGroup>().sortingLayerName = bossMeshRenderer.sortingLayerName;
		
		// Locals capture this fight's pair, so the handler destroys these instances even if the
		// fields are reassigned by a later fight.
		var playerFx = playerBgFx;
		var bossFx = bossBgFx;
		// The first completion on the player effect's animation state destroys both effects.
		playerBgFx.GetComponent<SkeletonAnimation>().AnimationState.Complete += _ => {
			           GameObject.Destroy(playerFx);
				       GameObject.Destroy(bossFx);
			       };
	}

	public GameObject CreateBgFx(Transform parent)
	{
		var avatarFx = gameInstantiator.Instantiate(avatarBossFxPrefab);
		avatarFx.transform.SetParent(parent, false);
		return avatarFx;
	}
}
