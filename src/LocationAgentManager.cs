/*
 * Places NPC agent avatars on an ordered list of scene nodes, driven by the player's slot states,
 * location, co-star and power-save observables. agentAvatarsByNode is the shared record of what
 * each node shows, and every placement, shift and removal goes through AddAvatarToNode and
 * ClearNode, so the dictionary and the released controllers stay in step. A location change
 * rebuilds all nodes from the active slots and the co-star. Slot and co-star changes either push a
 * new avatar in at the front, shifting the others back, or clear a node and close the gap. A
 * node's index picks its sorting layer, its sorting order and the strength of its tint.
 */
using Spine.Unity;
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Entries sharing a name are grouped into one location's tint list in Start.
/// </summary>
[Serializable]
public class LocationTint
{
	public string name;
	public Color tint;
}

public class LocationAgentManager : MonoBehaviour
{
	[Inject]
	private PlayerData player;

	[Inject]
	private AvatarAssetManager avatarAssetManager;

	[SerializeField]
	private List<GameObject> AgentNodes;

	[SerializeField]
	private List<LocationTint> locationTints;
	/// <summary>
	/// Each location's tints are repeated at the three tintAlphas, so one entry gives [alpha 0,
	/// 0.2, 0.5]; AddAvatarToNode indexes this list by the node's layer index, so only its first
	/// three entries are read.
	/// </summary>
	private Dictionary<string, List<Color>> tintsWithVariantsByLocation;

	private float[] tintAlphas = { 0.0f, 0.2f, 0.5f };

	private List<string> sortingLayers = new List<string>() { "bgCharacters1", "bgCharacters2", "bgCharacters3" };
	/// <summary>
	/// Maps a node index to both a sortingLayers index and a tint-variant index: nodes 0-1 get
	/// layer 0 and alpha 0, nodes 2-3 get layer 1 and alpha 0.2, and nodes 4-6 get layer 2 and
	/// alpha 0.5.
	/// </summary>
	private int[] slotSortingLayersIndices = { 0, 0, 1, 1, 2, 2, 2 };

	private Transform costarNode;

	/// <summary>
	/// Adding a slot here triggers AddAgent, and SetupAvatars reads these slots in Slot order.
	/// </summary>
	private ReactiveCollection<SlotState> activeSlots = new ReactiveCollection<SlotState>();
	/// <summary>
	/// Holds occupied nodes only; an empty node has no key, which is how every placement method
	/// tests for free space.
	/// </summary>
	private Dictionary<Transform, OtherAvatarController> agentAvatarsByNode = new Dictionary<Transform, OtherAvatarController>();

	void Start()
	{
		tintsWithVariantsByLocation = locationTints
			.GroupBy ((t) => t.name)
			.ToDictionary (
				(t) => t.Key,
				(t) => t.SelectMany ((b) => tintAlphas.Select ((a) => WithAlpha (b.tint, a))).ToList ()
			);

		bindLocationAndAgents();

		player.PowerSaveOn
			.Subscribe(SetPowerSaveMode)
			.AddTo(this);
	}

	/// <summary>
	/// Power save hides every node from index 2 on, but their avatars stay in agentAvatarsByNode
	/// and show again once it turns off.
	/// </summary>
	void SetPowerSaveMode(bool powerSave) {
		for (int i = 2; i < AgentNodes.Count; i++) {
			AgentNodes [i].gameObject.SetActive (!powerSave);
		}
	}

	void bindLocationAndAgents ()
	{
		// Each slot's Active stream is mapped to the slot itself, so SyncSlot reads the current
		// Active value from the slot.
		IEnumerable<IObservable<SlotState>> slotStateObserverConditions = player.SlotStates.Select(ss => ss.Active.Select(_ => ss));

		Observable.Merge (slotStateObserverConditions)
			.Subscribe (SyncSlot)
			.AddTo (this);

		// This is subscribed after the merge, so a slot whose Active emits during that
		// subscription is listed without an AddAgent call; SetupAvatars places such slots when
		// Location emits.
		activeSlots.ObserveAdd ()
			.Subscribe ((e) => {
				AddAgent (e.Value.Agent.Value.id);
			})
			.AddTo (this);

		player.Location.Subscribe (SetLocation).AddTo (this);
		// The first co-star value is skipped, because SetupAvatars places a co-star that is
		// already set when the location is applied.
		player.CurrentCoStar.Skip(1).Subscribe (SetCostar).AddTo (this);
		// The co-star leaves once the timer has run out.
		player.CoStarTimer.Where (t => t < Mathf.Epsilon).Subscribe (_ => SetCostar (string.Empty)).AddTo (this);
	}

	private void SetCostar (string costar)
	{
		//Costar should be at node 0 which means that there is no empty node for others. Clear
		if (costarNode != null) 
		{
			// The same co-star is already shown, so it keeps its node.
			if (agentAvatarsByNode [costarNode].avatar.DisplayName.Value == costar) 
			{
				return;
			}

			ClearNode (costarNode.gameObject);
			costarNode = null;
			// Closes the gap at node 0 left by the co-star who has gone.
			MoveAvatarsForwardIfPossible ();
		}

		if (!string.IsNullOrEmpty (costar)) {
			costarNode = AddAgent (costar, true);
		}
	}

	private Transform AddAgent (string agentId, bool costar = false)
	{
		//Costar is always at Node 0
		if (costar) {
			return PushAgentToNode (agentId, 0);
		}

		// New agents enter at the front but behind any co-star, and pushing shifts the others back
		// one node.
		return PushAgentToNode (agentId, costarNode == null ? 0 : 1);
	}

	private void SetLocation (string location)
	{
		// Rebuilding creates every controller again, so tints and animations follow the new
		// location; AddAvatarToNode reads it from player.Location, not from this argument.
		ClearAvatars ();
		SetupAvatars ();
	}

	private void ClearAvatars ()
	{
		foreach (var avatarController in agentAvatarsByNode.Values) {
			avatarAssetManager.ReleaseAvatar (avatarController);
		}

		agentAvatarsByNode.Clear ();
	}
		
	private void SetupAvatars ()
	{
		var slotAgentIds = activeSlots
			.OrderBy(s => s.Slot)
			.Select(s => s.Agent.Value.id)
			.ToList();

		// Places slots in Slot order at nodes 0, 1 and so on without shifting, and slots beyond
		// the node count get no avatar.
		for (int i = 0; i < Math.Min (slotAgentIds.Count, AgentNodes.Count); i++) {
			AddAgentAvatarToNode (slotAgentIds [i], i);
		}

		// Pushing the co-star to node 0 shifts the others: with A at node 0 and B at node 1, A
		// ends at 1, B at 2 and the co-star at 0.
		if (player.CurrentCoStar.HasValue && !string.IsNullOrEmpty (player.CurrentCoStar.Value) && player.CoStarTimer.Value > Mathf.Epsilon) {
			costarNode = AddAgent (player.CurrentCoStar.Value, true);
		}
	}

	private void SyncSlot (SlotState ss)
	{
		// Inactive or already listed slots are removed, and a removed slot's agent leaves its node;
		// Remove on a missing slot does nothing.
		if (ss.Active.Value && !activeSlots.Contains (ss)) {
			activeSlots.Add (ss);
		} else if (activeSlots.Remove (ss)) {
			// Matches the avatar's display name against the agent id; if nothing matches, the
			// default pair gives a null key and nothing is cleared.
			var node = agentAvatarsByNode.FirstOrDefault (a => a.Value.avatar.DisplayName.Value == ss.Agent.Value.id).Key;
			if (node != null) {
				ClearNode (node.gameObject);
				MoveAvatarsForwardIfPossible ();
			}
		}
	}

	private Color WithAlpha(Color c, float a) {
		c.a = a;
		return c;
	}

	private Transform PushAgentToNode(string agentId, int nodeIndex)
	{
		var npc = avatarAssetManager.Npcs [agentId];
		Avatar ava = avatarAssetManager.GetAvatarForNpc (npc.Name);
		return PushAvatarToNode (ava, nodeIndex);
	}

	private Transform PushAvatarToNode(Avatar avatar, int nodeIndex)
	{
		// When every node is occupied, the avatar at the last node is released to make room.
		if (agentAvatarsByNode.Count == AgentNodes.Count) {
			ClearNode (AgentNodes.Last());
		}

		//Don't overwrite existing avatars. Move them back.
		for (int i = AgentNodes.Count - 2; i >= nodeIndex; i--) 
		{
			// Walking from the back moves each avatar into a node that is already free, since
			// MoveAvatarToNode refuses occupied targets; with seven full nodes and a push at 0,
			// node 6 is cleared, then 5 moves to 6, and so on down to 0 moving to 1.
			if (agentAvatarsByNode.ContainsKey (AgentNodes [i].transform)) {
				MoveAvatarToNode (agentAvatarsByNode [AgentNodes [i].transform], i+1);
			}
		}

		return AddAvatarToNode (avatar, nodeIndex);
	}

	void MoveAvatarsForwardIfPossible()
	{
		// Each avatar moves at most one node per call, so one empty node closes fully, but a run
		// of two empty nodes leaves one gap.
		for (int i = 1; i < AgentNodes.Count; i++) 
		{
			if (!agentAvatarsByNode.ContainsKey (AgentNodes [i - 1].transform) && agentAvatarsByNode.ContainsKey (AgentNodes [i].transform)) {
				MoveAvatarToNode (agentAvatarsByNode [AgentNodes [i].transform], i-1);
			}
		}
	}

	/// <summary>
	/// Unlike PushAgentToNode, this places the avatar without shifting, replacing whatever the node
	/// holds.
	/// </summary>
	private Transform AddAgentAvatarToNode(string agentId, int nodeIndex)
	{
		var npc = avatarAssetManager.Npcs [agentId];
		Avatar ava = avatarAssetManager.GetAvatarForNpc (npc.Name);
		return AddAvatarToNode (ava, nodeIndex);
	}

	private Transform AddAvatarToNode (Avatar avatar, int nodeIndex)
	{
		if (agentAvatarsByNode.ContainsKey (AgentNodes [nodeIndex].transform)) {
			avatarAssetManager.ReleaseAvatar (
				agentAvatarsByNode [AgentNodes [nodeIndex].transform]
			);
		}

		// Locations without tint entries get Color.clear.
		var tint = !tintsWithVariantsByLocation.ContainsKey(player.Location.Value) ? 
			Color.clear : tintsWithVariantsByLocation[player.Location.Value][slotSortingLayersIndices [nodeIndex]];

		// The node index also serves as the sorting order within its layer.
		var newAvatar = avatarAssetManager.GetNpcAvatar (
			avatar,
			false,
			sortingLayers [slotSortingLayersIndices [nodeIndex]],
			nodeIndex,
			AgentNodes [nodeIndex].transform,
			tint: tint
		);

		agentAvatarsByNode [AgentNodes [nodeIndex].transform] = newAvatar;
		newAvatar.BindAgentAnimations (player.Location.Value);

		return AgentNodes [nodeIndex].transform;
	}

	private bool MoveAvatarToNode(OtherAvatarController ac, int nodeIndex)
	{
		// An occupied target is refused with false, and ac stays where it is.
		if (agentAvatarsByNode.ContainsKey (AgentNodes [nodeIndex].transform)) {
			return false;
		}

		//Node representing the node ac is currently in
		var currentNode = agentAvatarsByNode.Where(e => e.Value == ac).First().Key;

		//Clear old node and add agent to new node
		ClearNode (currentNode.gameObject);
		// The old controller is released and a new one is built from its Avatar data, so the moved
		// avatar takes the target node's layer, order and tint.
		AddAvatarToNode(ac.avatar, nodeIndex);		

		return true;
	}

	private GameObject FindFirstAvailableNode ()
	{
		return AgentNodes.Where (t => !agentAvatarsByNode.ContainsKey (t.transform)).FirstOrDefault ();
	}

	private void ClearNode (GameObject node)
	{
		ClearNode (AgentNodes.IndexOf (node));
	}

	private void ClearNode (int nodeIndex)
	{
		// A node that is already empty is left as it is.
		if (agentAvatarsByNode.ContainsKey (AgentNodes [nodeIndex].transform)) {

			//Release and remove avatar controller
			var ava = agentAvatarsByNode [AgentNodes [nodeIndex].transform];
			avatarAssetManager.ReleaseAvatar (ava);

			//Remove from dictionary
			agentAvatarsByNode.Remove (AgentNodes [nodeIndex].transform);
		}
	}
}
