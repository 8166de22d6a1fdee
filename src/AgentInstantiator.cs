/*
 * Each time the player's location emits, destroys the objects made on the previous run and creates
 * one copy of the agent prefab under each child of this object. Each copy is then told its slot
 * number.
 */
using System.Linq;
using Zenject;
using UniRx;
using UnityEngine;
using System.Collections.Generic;

public class AgentInstantiator : MonoBehaviour {
	[Inject] GameInstantiator instantiator;
	[Inject] PlayerData player;

	public GameObject AgentParentPrefab;

	List<GameObject> current = new List<GameObject> ();

	[Inject] void Init(){
		player.Location.Subscribe(l => { 
			ClearPreviousObjects();
			InitializeSlots(); 
		}
		).AddTo(this);
	}
	void InitializeSlots(){
		var children = gameObject.Children().ToArray();
		for (int i = 0; i < children.Count(); i++) {
			// Slots start at one: the third child (i = 2) gets slot 3 and the name prefab_Slot_3.
			int slot = i + 1;
			var obj = instantiator.Instantiate (AgentParentPrefab);
			obj.transform.SetParent (children [i].transform, false);
			obj.GetComponent<SlotSpecificManager> ().Init (slot);
			obj.name = AgentParentPrefab.name + "_Slot_" + slot;
			current.Add (obj);
		}
	}

	void ClearPreviousObjects(){
		for (int i = 0; i < current.Count; i++)
			current[i].DestroyAndNotify ();
		current.Clear ();
	}
}
