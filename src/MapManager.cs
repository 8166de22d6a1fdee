/*
 * Drives the map screen. It sets up each nightclub and gym location item from the parsed unlock
 * table, centers the scroll view on tapped locations, and shows an info popup tied to
 * MapService.SelectedLocation. The popup's visibility, title, description, story NPC and "you are
 * here" or "how to go here" panels are reactive subscriptions bound in Start and disposed with
 * this component. While the map is touchable, up to two touches per frame are tracked by finger id
 * and drive a pinch zoom around their midpoint, with the ScrollRect disabled until the touches
 * lift. The first superstar intro trigger plays a two-step centering tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using TSVParser;
using Zenject;
using DG.Tweening;
using System.Linq;

public class MapManager : MonoBehaviour
{
	[Inject] private GameInstantiator instantiator;
	[Inject] MapService map;
	[Inject] LocalizationService locService;
	[Inject] FollowersLeaderboardService leaderboardService;
	[Inject] PlayerData player;
	[Inject] UIState uiState;
	[Inject] AdService ads;
	[Inject] StoryService story;
	[Inject] AvatarRenderService agentRender;
	[Inject] FametubeService fametubeService;

	[SerializeField] GameObject[] Locations;
	[SerializeField] List<Button> LocationButtons;
	[SerializeField] GameObject MapTouchable;
	[SerializeField] Transform MapZoomable;
	[SerializeField] ScrollRect MapScrollRect;
	[SerializeField] Transform SuperstarLocation;
	[SerializeField] Transform SuperstarIntroDestination;
	[SerializeField] GameObject SuperstarComment;
	[SerializeField] GameObject SuperstarLocationInfo;

	[Header("Location Info variables")]
	[SerializeField] GameObject LocationInfo;
	[SerializeField] GameObject Available;
	[SerializeField] Text AvailTitleText;
	[SerializeField] Button GoToLocationButton;
	[SerializeField] GameObject YouAreHere;
	[SerializeField] GameObject HowToGoHere;
	[SerializeField] Button Avail_CloseLocationInfoButton;
	[SerializeField] Transform InfoPopupNPCNode;
	[SerializeField] GameObject StoryAvail;
	[SerializeField] GameObject NoStoryAvail;
	[SerializeField] Text LocationDescText;
	[SerializeField] Text LocationStoryGreetingText;

	/// <summary>
	/// Screen-space midpoint of the two pinch fingers. It is fixed when the second finger begins
	/// and zeroed on reset.
	/// </summary>
	Vector2 zoomPivotScreen;
	/// <summary>
	/// While true, SyncTouchesAndZoom does not reset the pinch state, so a disabled ScrollRect
	/// stays disabled during CenterOn's tween.
	/// </summary>
	bool centering = false;
	GameObject infoPopupNPC = null;

	/// <summary>
	/// Holds at most two entries, because HandleTouchBegan ignores a third finger.
	/// </summary>
	Dictionary<int, Touch> pinchTouchesByFingerId = new Dictionary<int, Touch>();

	void Start()
	{
		setupLocationItems();

		bindLocationButtons();
		bindLocationInfoPopup();
		bindSuperstarMapIntro();

		Observable.EveryUpdate().Where(_ => MapTouchable.activeInHierarchy)
		.Subscribe(_ => SyncTouchesAndZoom())
		.AddTo(this);
	}

	void bindScrollZoomInEditor()
	{
		Observable.EveryUpdate()
		.Where(_ => MapTouchable.activeInHierarchy && Input.mouseScrollDelta.magnitude > Mathf.Epsilon)
		.Subscribe(_ => {
			Vector3 scale = MapZoomable.localScale;

			float dy = Input.mouseScrollDelta.y;
			// Scrolling up (positive y) shrinks the map by 10% and scrolling down grows it by 10%.
			// For example, 1.0 becomes 0.9 or 1.1 before clamping to the pinch limits. Only x and
			// y change.
			float delta = dy > 0 ? 0.9f : 1.1f;
			float newScale = Mathf.Clamp(delta * scale.x, GameSettings.PINCH_ZOOM_MIN, GameSettings.PINCH_ZOOM_MAX);
			scale.x = newScale;
			scale.y = newScale;

			MapZoomable.localScale = scale;
		})
		.AddTo(this);
	}

	void bindLocationInfoPopup()
	{
		cleanupInfoPopup();

		// Skip(1) drops the value the ReactiveProperty replays on subscribe, so only later
		// selections drive the popup.
		IObservable<MapLocationItem> selectedLoc = map.SelectedLocation.Skip(1);
		// For each non-empty selection, this follows that item's Unlocked until the next selection
		// arrives. An earlier location's unlock changes therefore cannot toggle Available.
		IObservable<bool> selectedLocUnlocked = selectedLoc.Where(sl => sl != MapLocationItem.EMPTY)
			.SelectMany(sl => sl.Unlocked.TakeUntil(selectedLoc.Select(_ => true)));

		selectedLoc.Select(sl => sl != MapLocationItem.EMPTY).SubscribeToActive(LocationInfo)
		.AddTo(this);

		// Forcing the notify lets subscribers see the close even when the value is already EMPTY.
		Avail_CloseLocationInfoButton.OnClickAsObservable()
		.Subscribe(_ => map.SelectedLocation.SetValueAndForceNotify(MapLocationItem.EMPTY))
		.AddTo(this);

		selectedLocUnlocked.SubscribeToActive(Available)
		.AddTo(this);
		selectedLoc.Where(sl => sl != MapLocationItem.EMPTY).Select(sl => sl.LocalizedName).SubscribeToText(AvailTitleText)
		.AddTo(this);
		GoToLocationButton.OnClickAsObservable()
		.Subscribe(_ => map.SetNewLocation())
		.AddTo(this);

		// The go button is interactable only while the PrestigeGoLive menu is open.
		// DistinctUntilChanged passes only changes of that flag.
		IObservable<bool> locationSelectable = uiState.MenuOpen.Select(m => m == Menu.PrestigeGoLive).DistinctUntilChanged();

		locationSelectable.SubscribeToInteractable(GoToLocationButton)
		.AddTo(this);

		// YouAreHere shows when the selection is the player's current location and the go-live
		// menu is closed. HowToGoHere below uses the inverse location test, so at most one of the
		// two is active.
		map.SelectedLocation.CombineLatest(player.Location, (mapLoc, playerLoc) => mapLoc.LocationID == playerLoc)
		.CombineLatest(locationSelectable, (l, available) => l && !available)
		.SubscribeToActive(YouAreHere)
		.AddTo(this);
		map.SelectedLocation.CombineLatest(player.Location, (mapLoc, playerLoc) => mapLoc.LocationID != playerLoc)
		.CombineLatest(locationSelectable, (l, available) => l && !available)
		.SubscribeToActive(HowToGoHere)
		.AddTo(this);

		// Each time the popup enables with a selection, this follows that location's Story stream
		// until the popup disables, rebuilding the NPC preview for every story value.
		LocationInfo.OnEnableAsObservable().Where(_ => map.SelectedLocation.Value != MapLocationItem.EMPTY)
		.SelectMany(_ => map.SelectedLocation.Value.Story.TakeUntil(LocationInfo.OnDisableAsObservable()))
		.Subscribe(n => {
			// Clearing first means a new story value never leaves two preview models under the
			// node.
			cleanupInfoPopup();

			LocationStoryGreetingText.text = n.LocalizedGreeting;
			StoryAvail.SetActive(n != NPCStorySequence.EMPTY);
			NoStoryAvail.SetActive(n == NPCStorySequence.EMPTY);

            if (n != NPCStorySequence.EMPTY)
			{
				// The prefab path is "Agents/" plus the story's Npc value. Passing false to
				// SetParent keeps the prefab's local layout under the node.
				infoPopupNPC = instantiator.Instantiate("Agents/" + n.Npc);
				infoPopupNPC.transform.SetParent(InfoPopupNPCNode, false);
			}
		})
		.AddTo(this);

		// Hiding and then re-showing the popup on the next frame forces OnDisable and OnEnable, so
		// the story subscription restarts for the new location. The check skips re-showing when
		// the selection was cleared within that frame.
		map.SelectedLocation.Where(sl => sl != MapLocationItem.EMPTY)
			.Subscribe(_ => {
				LocationInfo.SetActive(false);

				Observable.NextFrame()
				.Where(__ => map.SelectedLocation.Value != MapLocationItem.EMPTY)
				.Subscribe(__ => {
					LocationInfo.SetActive(true);
				}).AddTo(this);
			}).AddTo(this);

		LocationInfo.OnDisableAsObservable()
		.Subscribe(_ => cleanupInfoPopup())
		.AddTo(this);

		// Unlike the title, the description also updates for EMPTY, using that item's
		// LocalizedDesc.
		map.SelectedLocation.Select(sl => sl.LocalizedDesc).SubscribeToText(LocationDescText)
		.AddTo(this);

		// Returning to the map as the parent menu clears any selection, which hides the popup.
		uiState.ParentMenuOpen.Where(pm => pm == Menu.Map)
		.Subscribe(_ => map.SelectedLocation.Value = MapLocationItem.EMPTY)
		.AddTo(this);
	}
	
	/// <summary>
	/// Removes the NPC preview and resets the popup to its no-story state with an empty greeting.
	/// This runs at bind time, before each story value, and whenever the popup disables.
	/// </summary>
	void cleanupInfoPopup()
	{
		if (infoPopupNPC != null)
			infoPopupNPC.DestroyAndNotify();
		
		NoStoryAvail.SetActive(true);
		StoryAvail.SetActive(false);
		LocationStoryGreetingText.text = string.Empty;
	}

	void bindLocationButtons()
	{
		for (int i = 0; i < LocationButtons.Count; ++i)
		{
			// The lambda captures b, which is a fresh variable each iteration, so each button
			// centers on itself.
			Button b = LocationButtons[i];
			b.OnClickAsObservable()
			.Subscribe(_ => CenterOn(b.transform))
			.AddTo(this);
		}
	}

	void bindSuperstarMapIntro()
	{
		// Take(1) means the intro runs only on the first trigger.
		story.SuperstarMapIntroTrigger.Take(1)
		.Subscribe(_ => superstarMapIntroSequence())
		.AddTo(this);
	}

	/// <summary>
	/// The sequence centers on the superstar location over 1.8 seconds and then shows the comment.
	/// After 2 seconds it waits for one click on the info's button, hides the comment and centers
	/// on the destination. The info is hidden when that tween finishes.
	/// </summary>
	void superstarMapIntroSequence()
	{
		Button button = SuperstarLocationInfo.GetComponentInChildren<Button>();

		SuperstarComment.SetActive(false);
		SuperstarLocationInfo.SetActive(true);
		CenterOn(SuperstarLocation, 1.8f, () => 
		{
			SuperstarComment.SetActive(true);
			Observable.Timer(TimeSpan.FromSeconds(2))
			.SelectMany(_ => button.OnClickAsObservable().Take(1))
			.Subscribe(_ => {
				SuperstarComment.SetActive(false);
				CenterOn(SuperstarIntroDestination, 1.8f, () => 
				{
					SuperstarLocationInfo.SetActive(false);
				});
			}).AddTo(this);
		});
	}

	/// <summary>
	/// Pairs each ID from Nightclub_1 to Nightclub_3 and Gym_1 to Gym_4 with the unlock row and the
	/// scene object of the same name. It sets up the object's LocationItem and skips an ID missing
	/// from either side. The limit comes from the leaderboard tier for TierReq. The name comes from
	/// LocKey and the description from "&lt;id&gt;.mapDescription".
	/// </summary>
	void setupLocationItems()
	{
		String templateBarName = "Nightclub";
		String locID = templateBarName + "_" + 1;

		// Here i runs from 1 to 3, giving Nightclub_1 through Nightclub_3.
		for (int i = 1; i < 4; ++i)
		{
			locID = templateBarName + "_" + i;
			LocationUnlock locUnlock = map.LocationUnlocks.Where(ul => ul.Location == locID).FirstOrDefault();
			GameObject locObj = Locations.Where(l => l.name == locID).FirstOrDefault();
			if (null != locUnlock && null != locObj)
			{
				LeaderboardTier tier = leaderboardService.GetLeaderboardTier(locUnlock.TierReq);
				int limit = tier.Limit;
				string name = locService.Text(locUnlock.LocKey);
				string desc = locService.Text(locID + ".mapDescription");
				locObj.GetComponent<LocationItem>().SetupItem(map, story, agentRender, fametubeService, 
					leaderboardService, player, locID, limit, name, desc);
			}
		}

		templateBarName = "Gym";
		locID = templateBarName + "_" + 1;

		// Here i runs from 1 to 4, giving Gym_1 through Gym_4.
		for (int i = 1; i < 5; ++i)
		{
			locID = templateBarName + "_" + i;
			LocationUnlock locUnlock = map.LocationUnlocks.Where(ul => ul.Location == locID).FirstOrDefault();
			GameObject locObj = Locations.Where(l => l.name == locID).FirstOrDefault();
			if (null != locUnlock && null != locObj)
			{
				LeaderboardTier tier = leaderboardService.GetLeaderboardTier(locUnlock.TierReq);
				int limit = tier.Limit;
				string name = locService.Text(locUnlock.LocKey);
				string desc = locService.Text(locID + ".mapDescription");
				locObj.GetComponent<LocationItem>().SetupItem(map, story, agentRender, fametubeService, 
					leaderboardService, player, locID, limit, name, desc);
			}
		}
	}

	/// <summary>
	/// Tweens the content position and the zoom back to scale 1 together over time seconds. The
	/// callback runs when the scale tween completes.
	/// </summary>
	void CenterOn(Transform target, float time = 0.3f, Action postCallback = null)
	{
		Vector3 targetOffset = new Vector3(0, -2f, 0);
		Vector3 normalScale = new Vector3(1f, 1f, 1f);

		// The destination is measured at scale 1 because that is where the tween ends.
		// ForceUpdateCanvases makes the layout reflect each temporary scale before reading
		// positions. The target point sits 2 world units below the target.
		Vector3 oldScale = MapZoomable.localScale;
		MapZoomable.localScale = normalScale;
		Canvas.ForceUpdateCanvases();
		Vector2 destPos = MapScrollRect.transform.InverseTransformPoint(MapScrollRect.content.transform.position) -
			MapScrollRect.transform.InverseTransformPoint(target.position + targetOffset);
		MapZoomable.localScale = oldScale;
		Canvas.ForceUpdateCanvases();

		centering = true;
		DOTween.To(() => MapScrollRect.content.anchoredPosition, p => MapScrollRect.content.anchoredPosition = p, destPos, time)
			.SetEase(Ease.InOutQuad);
		DOTween.To(() => MapZoomable.localScale, s => MapZoomable.localScale = s, normalScale, time)
			.SetEase(Ease.InOutQuad)
			.OnComplete(() => 
			{
				centering = false;
				if (null != postCallback)
					postCallback();
			});
	}

	/// <summary>
	/// When no finger touches, scrolling is disabled and no centering runs, the pinch state resets
	/// and scrolling is re-enabled. Otherwise tracked touches update by phase, and zoom happens
	/// whenever exactly two are tracked.
	/// </summary>
	void SyncTouchesAndZoom()
	{
		if (Input.touchCount == 0 && !MapScrollRect.enabled && !centering)
		{
			ResetPinchZoom();
			return;
		}

		for (int i = 0; i < Input.touchCount; i++)
		{
			var touch = Input.GetTouch(i);
			switch (touch.phase)
			{
				case TouchPhase.Began:
					HandleTouchBegan(touch);
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					// Only fingers stored by HandleTouchBegan are refreshed. Extra fingers are
					// ignored.
					if (pinchTouchesByFingerId.ContainsKey(touch.fingerId))
					{
						pinchTouchesByFingerId[touch.fingerId] = touch;
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					// Lifting one finger drops the count below two and stops the zoom. The
					// ScrollRect stays disabled until every finger lifts.
					pinchTouchesByFingerId.Remove(touch.fingerId);
					break;
			}
		}

		if (pinchTouchesByFingerId.Count == 2)
		{
			DoPinchZoom(pinchTouchesByFingerId.Values.ToList());
		}
	}

	void HandleTouchBegan(Touch t)
	{
		if (pinchTouchesByFingerId.Count < 2)
		{
			pinchTouchesByFingerId[t.fingerId] = t;
		}

		if (pinchTouchesByFingerId.Count == 2)
		{
			List<Touch> touches = pinchTouchesByFingerId.Values.ToList();
			// For example, touches at (100,200) and (300,400) give a pivot of (200,300).
			zoomPivotScreen = (touches[0].position + touches[1].position) / 2;
		}
	}

	void DoPinchZoom(List<Touch> touches)
	{
		if (touches.Count < 2)
		{
			return;
		}

		Canvas.ForceUpdateCanvases();

		var touchZero = touches[0];
		var touchOne = touches[1];

		MapScrollRect.enabled = false;

		var scale = MapZoomable.transform.localScale;

		// scaleRatio is the scale before this frame's change.
		float scaleRatio = scale.x;
		Vector2 contentSize = new Vector2(MapScrollRect.content.rect.width * scaleRatio,
			MapScrollRect.content.rect.height * scaleRatio);
		// Converts the normalized scroll into the pixel offset of the visible window inside the
		// scaled content. For example, content 2000 wide at scale 1 on a 1000-wide screen at x 0.5
		// gives 500, so the pivot becomes 200+500=700.
		Vector2 scaledPosition = new Vector2(
			MapScrollRect.normalizedPosition.x * (contentSize.x - Screen.width),
			MapScrollRect.normalizedPosition.y * (contentSize.y - Screen.height));
		Vector2 pivot = zoomPivotScreen + scaledPosition;

		var prevPos0 = touchZero.position - touchZero.deltaPosition;
		var prevPos1 = touchOne.position - touchOne.deltaPosition;

		// Last frame's positions are rebuilt from deltaPosition, so diff is this frame's change in
		// finger spread.
		var prevDist = (prevPos0 - prevPos1).magnitude;
		var currDist = (touchZero.position - touchOne.position).magnitude;

		var diff = currDist - prevDist;
		float newScale = Mathf.Clamp(scale.x + (diff * GameSettings.PINCH_ZOOM_SPEED), GameSettings.PINCH_ZOOM_MIN, GameSettings.PINCH_ZOOM_MAX);

		scale.x = newScale;
		scale.y = newScale;

		// Scaling the pivot by new/old scale gives its content position after the zoom.
		// Subtracting the screen pivot gives the new window offset, which is normalized by the
		// scrollable range and clamped. For example, 700 at scale 1 to 1.5 gives 1050, then 850,
		// and 850 divided by (3000-1000) gives 0.425.
		var scaledPivotPoint = newScale / scaleRatio * pivot;
		var toward = scaledPivotPoint - zoomPivotScreen;
		Vector2 scrollPosition =
			new Vector2(
				Mathf.Clamp(toward.x / (newScale * MapScrollRect.content.rect.width - Screen.width), 0, 1),
				Mathf.Clamp(toward.y / (newScale * MapScrollRect.content.rect.height - Screen.height), 0, 1));

		MapZoomable.transform.localScale = scale;
		MapScrollRect.normalizedPosition = scrollPosition;
	}

	void ResetPinchZoom()
	{
		MapScrollRect.enabled = true;
		zoomPivotScreen = Vector2.zero;
		pinchTouchesByFingerId.Clear();
	}

	public void OrderRide()
	{
		ads.ShowAd(AdPlacement.map);
	}
}
