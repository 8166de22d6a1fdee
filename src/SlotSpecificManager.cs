using System;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using UI.Actions.Services;
using UI.Complex;
using UI.Units.Complex;
using UI.Units.Constant;
using UI.Services;
using UI.Complex.Unity;
using UI.Units.Simple.Button;
using UI.Units.Simple.TextMeshPro;
using UI.Units.Simple.Unity;
using UI.Units.Complex.Reactive;
using UnityEngine.UI;
using Zenject;
using UnityEngine.UI.Extensions;
using UniRx;

public abstract class SlotSpecificManager : MonoBehaviour  {
    [Inject] protected GameService gameService;
    protected SlotState myState;
    protected AgentEconomy economy;
    protected SlotEconomyRunner economyRunner;
    
    /// <summary>
    /// Fields are filled from the economy runner for this id before bindSubscriptions, so
    /// subclasses can use myState and economy there.
    /// </summary>
    public void Init(int id) {
		economyRunner = gameService.EconomyRunners[id];
		myState = economyRunner.myState;
    	economy = economyRunner.Economy;
    	bindSubscriptions();
    }
    
    /// <summary>
    /// Called once from Init, after myState, economy and economyRunner are set.
    /// </summary>
    protected abstract void bindSubscriptions();
}
