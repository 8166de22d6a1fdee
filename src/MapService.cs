/*
 * Holds the parsed unlock table and the map's current selection, which starts EMPTY. Init fills
 * LocationUnlocks on injection, so the table is null before that.
 */
using System.Collections.Generic;
using TSVParser;
using Zenject;
using UniRx;

public class MapService
{
	[Inject] PlayerData player;
	[Inject] UIState uiState;

	public List<LocationUnlock> LocationUnlocks;

	public ReactiveProperty<MapLocationItem> SelectedLocation = new ReactiveProperty<MapLocationItem>(MapLocationItem.EMPTY);

	[Inject] void Init()
	{
		LocationUnlocks = LocationUnlockParser.parse();
	}

	public void SetNewLocation()
	{ 
		// Travel happens only for a non-empty, unlocked selection. It closes the parent menu,
		// forces a notify of the player's location even if unchanged, and then clears the
		// selection.
		if (SelectedLocation.Value != MapLocationItem.EMPTY && SelectedLocation.Value.Unlocked.Value)
		{
			uiState.CloseParentMenu("SetNewLocation");

			player.Location.SetValueAndForceNotify(SelectedLocation.Value.LocationID);

			SelectedLocation.Value = MapLocationItem.EMPTY;
		}
	}
}
