/*
 * Groups one NPC's story sequences by placement: start, middle, prestige and end. It works out
 * which placement comes next from a collection of completed sequence IDs. Only the first sequence
 * of each list is checked against that collection. GetNextStorySequence, Completed and OkToShow
 * all take their answer from the same private state check, so for a given collection they agree.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class NPCStorySequence
{
    public string Npc;
    public string Location;

    public string GreetingLocID;
    public string LocalizedGreeting;
    public List<StorySequence> Start, Middle, Prestige, End;

    /// <summary>
    /// Shared placeholder built by the empty constructor, so its NPC, location and placement lists
    /// are all null.
    /// </summary>
    public static NPCStorySequence EMPTY = new NPCStorySequence();

    public NPCStorySequence() { }

    public NPCStorySequence(string npc, string l, string gr, List<StorySequence> startL, List<StorySequence> middleL, List<StorySequence> prestigeL, List<StorySequence> endL)
    {
        Npc = npc;
        Location = l;
        GreetingLocID = gr;
        Start = startL;
        Middle = middleL;
        Prestige = prestigeL;
        End = endL;
    }

    public StorySequence GetNextStorySequence(ReactiveCollection<string> complIDs)
    {
        switch (getPlacementState(complIDs))
        {
            case StoryPlacement.END:
                return End[0];

            case StoryPlacement.PRESTIGE:
                return Prestige[0];

            case StoryPlacement.MIDDLE:
                return Middle[0];

            case StoryPlacement.START:
                return Start[0];

            // COMPLETED lands here, because the last END sequence is already done, so a finished
            // NPC yields the shared empty sequence.
            default:
                return StorySequence.EMPTY;
        }
    }

    public bool Completed(ReactiveCollection<string> complIDs)
    {
        return getPlacementState(complIDs) == StoryPlacement.COMPLETED;
    }

    /// <summary>
    /// True only when the requested placement is exactly the computed next one and the NPC is not
    /// finished.
    /// </summary>
    public bool OkToShow(ReactiveCollection<string> complIDs, StoryPlacement storyPlacement)
    {
        StoryPlacement next = getPlacementState(complIDs);

        return next != StoryPlacement.COMPLETED && storyPlacement == next;
    }

    /// <summary>
    /// Checks from the last placement backwards, so the furthest completed stage wins. For example,
    /// if the IDs of Start[0] and Middle[0] are both in complIDs, the Middle check matches first
    /// and the result is PRESTIGE. If none is present the result stays START. All four lists must
    /// be non-empty, or indexing [0] throws.
    /// </summary>
    private StoryPlacement getPlacementState(ReactiveCollection<string> complIDs)
    {
        StoryPlacement ret = StoryPlacement.START;
        if (complIDs.Contains(End[0].id))
        {
            ret = StoryPlacement.COMPLETED;
        }
        else if (complIDs.Contains(Prestige[0].id))
        {
            ret = StoryPlacement.END;
        }
        else if (complIDs.Contains(Middle[0].id))
        {
            ret = StoryPlacement.PRESTIGE;
        }
        else if (complIDs.Contains(Start[0].id))
        {
            ret = StoryPlacement.MIDDLE;
        }

        return ret;
    }
}
