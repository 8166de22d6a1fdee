/*
 * Schedules Android local notifications while the app is paused and cancels them when it resumes.
 * At injection it reads the "LocalNotifications" TSV resource twice. Column 4 gives the positive
 * hour offsets for day-by-day messages, and columns 0 and 2 give each row's message type and
 * localization key. On pause, generateLocalNotifications builds one message per timing plus the
 * cat, story and starter-bundle timer messages, each text picked at random among matching rows.
 * SetLocalNotifications then schedules them with IDs equal to their list position, but only once
 * the player has opted in. Cancelling clears everything and also cancels IDs 0 through
 * MAX_NOTIFICATIONS − 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;
using Area730;
using Area730.Notifications;
using UnityEngine;
using Big;

//------------------------------------------------------

public class NotificationService : IInitializable
{
	[Inject] BaseData Data;
	[Inject(Id = "Root")] GameObject root;
	[Inject] ApplicationStateService applicationStateService;
	[Inject] GameService game; 
	[Inject] StoryService story;
	[Inject] LocalizationService loc;

	[Inject] GameSettings settings;

	//------------------------------------------------------
	// Private data

	List<int> m_messageTimings = new List<int>();
	List<LocalNotificationItem> Items = new List<LocalNotificationItem>();

	//------------------------------------------------------
	// Constants

	const int MAX_NOTIFICATIONS = 30;

	public enum MessageType
	{
		generic,
		goldAmount,
		numberOfAgents,
		friendAction,
		cat,
		bundle1,
		story
	}
	//------------------------------------------------------
	// Private methods
	private List<LocalNotificationItem> parseLocalNotifications()
	{
		// The first TSV row is skipped as a header. Enum.Parse throws if column 0 does not name a
		// MessageType.
		var records = from line in TSVParser.parser.parseResource("LocalNotifications").Skip(1) select line;   
		return records.Select(line => new LocalNotificationItem((MessageType) Enum.Parse(typeof(MessageType), line[0]), line[2])).ToList();
	}

	private List<int> SetTimings()
	{
		var records = from line in TSVParser.parser.parseResource("LocalNotifications").Skip(1) select line;   
		// Column 4 is read with a fallback of 0 and only positive values are kept, so each
		// remaining row gives one offset in hours; for example, 24 and 72 give messages one and
		// three days out.
		return records.Select(line => TSVExtracting.asInt(line, 4, _ => 0)).Where(t => t > 0).ToList();
	}
	
	//------------------------------------------------------
	// Zenject construcion
	
	[Inject]
	void Init()
	{
		if (settings.DebugBuild)
			Debuggable.debug(this, "Initialising NotificationService.");

		// Timings and items must be loaded here, because the pause handler reads both when it
		// builds messages.
		m_messageTimings = SetTimings();
		Items = parseLocalNotifications();

		// Removes anything still scheduled from an earlier session before the app starts running.
		CancelLocalNotifications();
	}

	public void Initialize()
	{
		// check resume and pause transitions
		applicationStateService.StateTransition.Where(t => t.IsResuming()).Subscribe(_ => 
		{
			CancelLocalNotifications();
		}).AddTo (root);
		
		applicationStateService.StateTransition.Where(t => t.IsPausing()).Subscribe(_ => 
		{
			SetLocalNotifications();
		}).AddTo (root);
	}
	
	//------------------------------------------------------
	// Public methods
	
	void SetLocalNotifications() 
	{
		// Cancelling first keeps IDs from an earlier pause from stacking with the new ones, since
		// scheduling reuses IDs from 0 upward.
		CancelLocalNotifications();
		List<Message> messages = generateLocalNotifications();
		SetLocalNotifications(messages);
	}
	
	List<Message> generateLocalNotifications() 
	{
		List<Message> messages = new List<Message>();
		
		// gets all the friends who played the game
		List<string> friends = new List<string>();
		foreach (var pair in game.Player.FBPlayers)
		{
			friends.Add(pair.Value.Name);
		}

		// street retained - day by day ------------------------------------------------

		foreach (var time in m_messageTimings)
		{
			// Each TSV timing is in hours. The resulting TimeSpan serves as both the notification
			// delay and the offline span for the profit estimate.
			TimeSpan adjustedTime = TimeSpan.FromHours((double) time);
			var message = createDayRetainedMessage(adjustedTime, friends);
			if (message != null)
				messages.Add (message);
		}

		// cat timer and story timer
		if (game.Player.CatTimer.Value >30) {
			// The message fires 30 seconds before the cat timer runs out; CatTimer 330 gives a 300
			// s delay. Timers of 30 or less add no message.
			var message = createMessage (MessageType.cat, 
				TimeSpan.FromSeconds ((double) game.Player.CatTimer.Value).Subtract (TimeSpan.FromSeconds (30.0)));
			if (message != null)
				messages.Add (message);
		}

		if (game.Player.StoryCooldown.Value > 30 && story.NPCStories.ContainsKey (game.Player.StoryTier.Value + 1)) {
			// Only the first NPC story of the next tier is used. Unlike the cat and bundle
			// messages, its delay is the full cooldown, with nothing subtracted.
			var nextStory = story.NPCStories [game.Player.StoryTier.Value + 1].Select (l => l).FirstOrDefault ();
			if (nextStory != null) {
				var message = createStoryMessage (nextStory.Npc, 
					TimeSpan.FromSeconds ((double)game.Player.StoryCooldown.Value));
				if(message != null)
					messages.Add (message);
			}
		}

		if (game.Player.OfferTimer.Value > 600 && game.Player.CurrentOfferID.Value == OfferService.STARTER_PACK_OFFER_BUNDLE) {
			// Only for the starter pack offer, firing 600 s before it ends; OfferTimer 1800 gives
			// a 1200 s delay.
			var message = createMessage (MessageType.bundle1, 
				TimeSpan.FromSeconds ((double) game.Player.OfferTimer.Value).Subtract (TimeSpan.FromSeconds (600.0)));
			if (message != null)
				messages.Add (message);
		}

		return messages;
	}

	/// <summary>
	/// Estimates the gold earned offline over the given span. It counts locked, unlock-enabled
	/// runners whose price is below that gold, keeps only the item types that make sense, formats
	/// each one, and returns one at random. Returns null when no item qualifies.
	/// </summary>
	Message createDayRetainedMessage(TimeSpan time, List<string> friends)
	{
		// Should we give messages?

		BigDouble goldAvailable = 0.0;

		// Get the time after that.
		long timeInSeconds = (long) time.TotalSeconds;

		// Get the maximum possible number of seconds.
		long maxTimeInSeconds = (long) Mathf.Min (timeInSeconds, game.Player.CoStarTimer.Value);

		// Calculate the profits from the offline
		goldAvailable = game.calculateFutureProfits (timeInSeconds, maxTimeInSeconds) * settings.CoinsPerLike * settings.IdleCoinMultiplier;

		// Calculate what new supplies can be unlocked.
		int numberOfAgentsCanUnlock = game.EconomyRunners.Values.Where (runner => 
			!runner.myState.Active.Value).Where (runner => 
			runner.UnlockEnabled.Value).Where (runner => 
			runner.UnlockPrice.Value < goldAvailable).Count ();


		// The filters drop gold messages for 1 gold or less, agent messages when nothing can be
		// unlocked, and friend messages when the player has no friends. Cat, bundle1 and story
		// rows are always dropped, since they have their own timers.
		List<LocalNotificationItem> relevantItems = Items
			.Where(item => !(item.type == MessageType.goldAmount && goldAvailable <= 1))
			.Where(item => !(item.type == MessageType.numberOfAgents && !(numberOfAgentsCanUnlock > 0)))
			.Where(item => !(item.type == MessageType.friendAction && !(friends.Count() > 0)))
			.Where(item => !(item.type == MessageType.cat))
			.Where(item => !(item.type == MessageType.bundle1))
			.Where(item => !(item.type == MessageType.story))
			.ToList();

		List<Message> messages = new List<Message>();

		foreach (var item in relevantItems) {
			switch (item.type) {
			case MessageType.generic:
				messages.Add (new Message (time, loc.Text (item.locKey)));
				break;

			case MessageType.goldAmount:
				messages.Add (new Message (time, loc.Text (item.locKey, BigString.ToString (goldAvailable, 2))));
				break;

			case MessageType.numberOfAgents:
				messages.Add (new Message(time, loc.Text(item.locKey, numberOfAgentsCanUnlock.ToString())));
				break;

			case MessageType.friendAction:
				// The friend filter guarantees the list is non-empty here. Random.Range with int
				// arguments excludes the upper bound, so the index stays in range.
				messages.Add (new Message (time, loc.Text (item.locKey, friends [UnityEngine.Random.Range (0, friends.Count ())])));
				break;

			default:
				if (settings.DebugBuild)
					Debuggable.error (this, "Null argument for MessageType ", item.type);
				break;
			}
		}

		Message message = null;

		if (messages.Count > 0) {
			message = messages [UnityEngine.Random.Range (0, messages.Count)];
		} else {
			if (settings.DebugBuild)
				Debuggable.error (this, "Null list of messages for m_messageType ");
		}

		return message;
	}

	Message createStoryMessage(string npc, TimeSpan time) 
	{
		var messages = Items
			.Where(item => (item.type == MessageType.story))
			.Select (item => new Message (time, loc.Text(item.locKey,loc.Text("Agents." + npc))))
			.ToList();
			
		Message message = null;
			
		if (messages.Count > 0) {
			message = messages [UnityEngine.Random.Range (0, messages.Count)];
		} else {
			if (settings.DebugBuild)
				Debuggable.error (this, "Null list of  messages for m_messageType ");
		}
		return message;
	} 
	
	Message createMessage(MessageType mt, TimeSpan time) 
	{
		var messages = Items
			.Where(item => (item.type == mt))
			.Select (item => new Message (time, loc.Text(item.locKey)))
			.ToList();

		Message message = null;

		if (messages.Count > 0) {
			message = messages [UnityEngine.Random.Range (0, messages.Count)];
		} else {
			if (settings.DebugBuild)
				Debuggable.error (this, "Null list of  messages for m_messageType ");
		}
		return message;
	} 
	
	public void CancelLocalNotifications()
	{
		CancelAllAndroidLocalNotifications();
	}
	
	public void RequestPermissionForNotifications()
	{
		Data.NotificationDecision.Value = true;
	}
	
	/// <summary>
	/// Each message's position becomes its notification ID, which matches the
	/// 0..MAX_NOTIFICATIONS−1 range that cancelling clears. Nothing is scheduled until
	/// RequestPermissionForNotifications has set the decision flag.
	/// </summary>
	public void SetLocalNotifications(List<Message> messages)
	{		
		if (Data.NotificationDecision.Value) {
			
			// The count is one message per timing plus up to three timer messages, so more than 27
			// timing rows can exceed the limit of 30 and throw.
			if (messages.Count() > MAX_NOTIFICATIONS)
				throw new System.SystemException ("Too many notifications.");

			foreach (var iteration in messages.Select ((message, i) => new {i, message})) {
				var nof = CreateAndroidLocalNotification (iteration.i, iteration.message.text, iteration.message.delay);
				ScheduleAndroidLocalNotification (nof);
			}
		}
	}
	
	private NotificationBuilder CreateAndroidLocalNotification(int i, string msg, TimeSpan delay)
	{
		// The title is a fixed string, and the message text is also used as the ticker. The delay
		// is relative to the moment of scheduling.
		var nf = new NotificationBuilder(i, "Idle Tuber Empire", msg);
		nf.setSmallIcon("notification_small").setLargeIcon("notification_large").setColor("#F25368").setTicker(msg).setDelay(delay);
		
		return nf;
	}
	
	private void ScheduleAndroidLocalNotification(NotificationBuilder b)
	{
		AndroidNotifications.scheduleNotification(b.build());
	}

	private void CancelAllAndroidLocalNotifications()
	{
		AndroidNotifications.clearAll();

		// Cancels each ID individually in addition to clearAll, covering every ID
		// SetLocalNotifications can assign.
		Enumerable.Range(0, MAX_NOTIFICATIONS)
			.ToList().ForEach(idx => { AndroidNotifications.cancelNotification(idx); });

		Debuggable.debug(this, MAX_NOTIFICATIONS + " notifications unscheduled");
	}
}

// Local notification container

public class LocalNotificationItem 
{
	/// <summary>
	/// The message type that decides when this row is eligible.
	/// </summary>
	public NotificationService.MessageType type;
	public string locKey;
    	
	public LocalNotificationItem(NotificationService.MessageType type, string localizedStringKey)
	{
		this.type = type;
		this.locKey = localizedStringKey;
	}
}

// Local notification message

public class Message
{
	/// <summary>
	/// Time from scheduling until the notification shows.
	/// </summary>
	public TimeSpan delay;
	public string text;
    	
	public Message(TimeSpan delay, string text)
	{
		this.delay = delay;
		this.text = text;
	}
}
