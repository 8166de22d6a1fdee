/*
 * Base for per-slot MonoBehaviours: Init(id) must be called after injection. It caches that slot's
 * runner, state and economy, and then calls the subclass's bindSubscriptions, which can use them.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using UnityEngine.UI;
using Zenject;
using UniRx;

public abstract class SlotSpecificManager : MonoBehaviour  {
    [Inject] protected GameService gameService;
    protected SlotState myState;
    protected AgentEconomy economy;
    protected SlotEconomyRunner economyRunner;
    
    public void Init(int id) {
		economyRunner = gameService.EconomyRunners[id];
		myState = economyRunner.myState;
    	economy = economyRunner.Economy;
    	bindSubscriptions();
    }
    
    protected abstract void bindSubscriptions();
}
