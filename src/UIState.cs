/*
 * Holds UI-wide reactive state shared by menus and views: a child menu slot, a parent menu slot,
 * the level state, and subjects that act as event streams for notifications, failed ads,
 * milestones, particles and object clicks. OpenMenu and the two close methods change the menu
 * slots.
 */
using System;
using Zenject;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UniRx;

/* class that keeps track of many UI states
 * PlayerData will contain the information that 
 * is saved to PlayerPrefs and the cloud
 * everything not important to game function
 * should live here */

public class UIState
{
	public UniRx.ReactiveProperty<Menu> MenuOpen = new UniRx.ReactiveProperty<Menu>(Menu.None);
	public UniRx.ReactiveProperty<Menu> ParentMenuOpen = new UniRx.ReactiveProperty<Menu>(Menu.None);

	public UniRx.ReactiveProperty<UILevelState> LevelState = new UniRx.ReactiveProperty<UILevelState>(UILevelState.CORE_STAGE_ACTIVE);
	public UniRx.Subject<NotificationBanner> Notifications = new UniRx.Subject<NotificationBanner>();
	public UniRx.Subject<AdService.V2PShowResult> FailedAds = new UniRx.Subject<AdService.V2PShowResult> ();
	public UniRx.Subject<bool> MilestoneReached = new UniRx.Subject<bool>();
	public UniRx.Subject<ParticleEventType> ParticleEvent = new UniRx.Subject<ParticleEventType>();
	public UniRx.Subject<string> ObjectClicks = new Subject<string>(); 

	public IObservable<bool> MenuOrParentMenuOpen;
	public IObservable<bool> NoMenusOpen;

	public UIState()
	{
		// These are derived streams: MenuOrParentMenuOpen merges the two slot checks with Or, and
		// NoMenusOpen is its negation.
		MenuOrParentMenuOpen = MenuOpen.Select(m => m != Menu.None).Or(ParentMenuOpen.Select(m => m != Menu.None));
		NoMenusOpen = MenuOrParentMenuOpen.Select(isOpen => !isOpen);
	}

	public void OpenMenu(Menu m)
	{
		// A parent menu replaces the parent slot and clears the child, so OpenMenu(Menu.None)
		// clears both slots; any other menu fills only the child slot.
		if (m.isParentMenu())
		{
			MenuOpen.Value = Menu.None;
			ParentMenuOpen.Value = m;
		}
		else
		{
			MenuOpen.Value = m;
		}
	}

	public void CloseMenus(string ReasonForClosingMenu)
	{
		MenuOpen.Value = Menu.None;
	}

	public void CloseParentMenu(string ReasonForClosingMenu)
	{
		// The child is cleared before the parent, so subscribers see the child menu close first.
		if (MenuOpen.Value != Menu.None)
		{
			MenuOpen.Value = Menu.None;
		}
		ParentMenuOpen.Value = Menu.None;
	}

}

public class NotificationBanner
{
	public string NotificationText;
	public GameObject NotificationIcon;

	public NotificationBanner(string s , GameObject g = null)
	{
		NotificationText = s;
		NotificationIcon = g;
	}
}

public static class MenuExt
{
	/// <summary>
	/// Menu.None counts as a parent menu, which is what makes OpenMenu(Menu.None) reset both slots.
	/// </summary>
	public static bool isParentMenu(this Menu menu)
	{
		switch (menu)
		{
			case Menu.None:
			case Menu.Agents:
			case Menu.Wardrobe:
			case Menu.Shop:
			case Menu.Fametube:
			case Menu.Map:
			case Menu.Goals:
			case Menu.StorySequence:
				return true;
			default:
				return false;
		}
	}
}

public class MenuClosed
{
	public string Menu;
	public string Reason;

	public MenuClosed(string Menu, string Reason)
	{
		this.Menu = Menu;
		this.Reason = Reason;
	}

	/// <summary>
	/// The two keys are fixed and distinct, so both entries are added; a null Menu or Reason is
	/// stored as a null value.
	/// </summary>
	public Dictionary<string,string> asDictionary()
	{
		var toReturn = new Dictionary<string, string>();
		try
		{
			toReturn.Add("Menu", Menu);
			toReturn.Add("ReasonClosed", Reason);
		}
		catch (Exception e)
		{
			toReturn.Add("Error", e.Message);
		}

		return toReturn;
	}
}
