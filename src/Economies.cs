/*
 * Holds the game's parsed economy tables (agent economies, agent slots, agents, milestones, tap
 * milestones and coin upgrades), filled once while Zenject injects the object.
 */
using System.Collections.Generic;
using Zenject;

public class Economies {


    [Inject]
    private UpgradeParser upgradeParser;
    
    [Inject]
    private MilestoneParser milestoneParser;

    public Dictionary<int, CycledMilestone> Milestones;
    public CycledMilestone TapMilestones;
    
    public List<AgentEconomy> AgentEconomies;
    public List<AgentSlot> AgentSlots;
    public List<Agent> Agents;

    public const int SlotAmount = 8;

    public CycledUpgrade CoinUpgrades;



    /// <summary>
    /// Zenject calls inject methods after filling the injected fields, so both parsers are set
    /// here; the three agent tables come from static parse calls instead.
    /// </summary>
    [Inject]
    private void Init() {
        AgentEconomies = AgentEconomyParser.parseEconomies();
        AgentSlots = AgentEconomyParser.parseAgentSlots();
        Agents = AgentEconomyParser.parseAgents();

        Milestones = milestoneParser.parseMilestones();
        TapMilestones = milestoneParser.parseTapMilestones();

        CoinUpgrades = upgradeParser.parseCoinUpgrades();
    }
}
