/*
 * Drives one slot's unlock button for an agent. bindSubscriptions fills the price and name texts,
 * wires the purchase click, and ties the button's visibility to the slot state. It also swaps the
 * afford and active visuals and spawns the agent preview the first time unlocking becomes enabled.
 * When the agent-unlocked popup closes, it fires the discovered animation.
 */
using UnityEngine;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using Big;
using Zenject;

public class UnlockManager : SlotSpecificManager
{
    [Zenject.Inject]
    protected PlayerData player;
    [Zenject.Inject]
    GameInstantiator instantiator;
    [Zenject.Inject]
    LocalizationService loc;
    [Zenject.Inject]
    UIState uIState;

    [SerializeField] Text UnlockPriceText;
    [SerializeField] Text AgentNameText;
    [SerializeField] Transform AgentNode;
    [SerializeField] GameObject ActiveNode;
    [SerializeField] GameObject CannotAfford;
    [SerializeField] GameObject CanAfford;
    [SerializeField] GameObject InActiveNode;

    [SerializeField]Animator DiscoveredAnimator;

    GameObject currentAgent;

    protected override void bindSubscriptions()
    {
        UnlockPriceText.text = BigString.ToString(economy.unlockCost, 2);
        AgentNameText.text = loc.Text("Agents." + myState.Agent.Value.id);

        bindUnlocking();
        bindUnlockVisibility();
        bindUnlockEnabled();

		bindDiscoveredAnimation();
    }

	void bindDiscoveredAnimation()
	{
		// Fires only on the change from AgentUnlockedPopup to no menu, and sets the trigger on the
		// frame after the popup closes.
		uIState.MenuOpen.Pairwise()
			.Where(m => m.Previous == Menu.AgentUnlockedPopup && m.Current == Menu.None)
			.DelayFrame(1)
			.Subscribe(_ => { DiscoveredAnimator.SetTrigger("AgentUnlocked"); })
			.AddTo(this);
	}

    void bindUnlocking()
    {
        gameObject.GetComponent<Button>().OnClickAsObservable()
                  .Subscribe(_ =>
                  {
                      // Goes through gameService.BuyWithGold with the runner's UnlockPrice; the
                      // callback sets investment level 1 and raises both the slot's and the
                      // lifetime unlock counters.
                      gameService.BuyWithGold(economyRunner.UnlockPrice.Value, "Unlock", () =>
                      {
                          economyRunner.myState.InvestmentLevel.Value = 1; // unlocking gives the first investment level
                          economyRunner.myState.UnlockedTimes.Value++;
                          player.LifetimeAgentsUnlocked.Value++;
                      });
                  })
                  .AddTo(this);
    }
    void bindUnlockVisibility()
    {
        // Feeds the inverse of myState.Active to SubscribeToActive on this button's object.
        myState.Active
               .Select(a => !a)
               .SubscribeToActive(gameObject)
               .AddTo(this);
    }
    void bindUnlockEnabled()
    {
        // Toggles the afford visuals by comparing coins with economy.unlockCost;
        // DistinctUntilChanged limits updates to changes in affordability.
        player.Coins
                     .Select(c => c >= economy.unlockCost)
                     .DistinctUntilChanged()
                     .Subscribe(a => {
                         CanAfford.SetActive(a);
                         CannotAfford.SetActive(!a);
                     })
                     .AddTo(this);

        //show the active or the inactive node depending on whether unlocking is enabled
        economyRunner.UnlockEnabled
                     .Subscribe(enabled => {
                         ActiveNode.SetActive(enabled);
                         InActiveNode.SetActive(!enabled);
                     })
                     .AddTo(this);

        //once unlocking becomes enabled, add the agent
        economyRunner.UnlockEnabled
                     .Where(u => u && !myState.Active.Value)
                     .Take(1)
                     .Subscribe(_ => addAgent())
                     .AddTo(this);        
        
    }

    void addAgent()
    {
        var agent = myState.Agent.Value;

        // Any earlier preview is destroyed first, so only one agent stays under AgentNode.
        if (currentAgent != null) currentAgent.DestroyAndNotify();

        currentAgent = instantiator.Instantiate("Agents/" + agent.id);
        currentAgent.transform.SetParent(AgentNode, false);

        var spriteRenderer = currentAgent.GetComponentInChildren<SpriteRenderer>();
        var container = currentAgent.GetComponentInChildren<NpcContainer>();

        // Each slot gets its own pair of sorting orders with the container above the sprite; for
        // example, slot 3 gives 7 and 8.
        if (spriteRenderer != null) spriteRenderer.sortingOrder = 2 * myState.Slot + 1;
        if (container != null) container.SetSortingOrder(2 * myState.Slot + 2);
        AgentNameText.text = loc.Text("Agents." + agent.id);
    }
}
