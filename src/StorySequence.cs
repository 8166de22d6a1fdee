/*
 * One scripted conversation, whose current line is published through the reactive Step.
 * StartSequence, or NextState from NONE, shows the Start line. Later NextState calls go from the
 * start line to the first option line, or straight to the endings. They then go from a chosen
 * option to its reply, through up to three ending lines, and finally to StoryComment.EMPTY.
 * Observers such as option buttons react to changes in Step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class StorySequence
{
    public int Tier;
    public string Location;
    public string Npc;
    public StoryPlacement Placement;

    public string id;
    public StoryComment Start;

    public List<Tuple<StoryComment, StoryComment>> DialogueOptions;
    public List<StoryComment> EndDialogue;

    /// <summary>
    /// True when the last dot segment is an integer above 1, for example "amy.2", so the first link
    /// "amy.1" and IDs without a number are false.
    /// </summary>
    public bool SequelStorySequence;

    public static StorySequence EMPTY = new StorySequence();

    public ReactiveProperty<StoryComment> Step = new ReactiveProperty<StoryComment>(StoryComment.EMPTY);

    public StorySequence() { }

    public StorySequence(int t, string l, string npc, StoryPlacement sp, string storyID, StoryComment sc, List<Tuple<StoryComment, StoryComment>> dialogue, List<StoryComment> end)
    {
        Step = new ReactiveProperty<StoryComment>(StoryComment.EMPTY);

        Tier = t;
        Location = l;
        Npc = npc;
        Placement = sp;

        id = storyID;
        Start = sc;

        DialogueOptions = dialogue;
        EndDialogue = end;

        string[] split = id.Split(".".ToCharArray());
        int count = 0;

        SequelStorySequence = split.nonEmpty(split.Count() - 1) && int.TryParse(split[split.Count() - 1], out count) && count > 1;
    }

    public void StartSequence()
    {
        Step.Value = Start;
    }

    /// <summary>
    /// option 0 means a plain advance; values 1 to 3 pick a reply. The next line depends on the
    /// state of the current Step.
    /// </summary>
    public void NextState(int option = 0)
    {
        if (Step.Value.State == StorySequenceState.NONE)
        {
            Step.Value = Start;
        }
        else if (Step.Value.State == StorySequenceState.START)
        {
            if (DialogueOptions.Count > 0)
            {
                // Only the first pair's option comment is published. Every option comment has
                // state OPTIONS, so observers keyed on that state treat this as the point of
                // choice.
                Step.Value = DialogueOptions[0].Item1;
            }
            else if (EndDialogue.Count > 0)
            {
                Step.Value = EndDialogue[0];
            }
            else
            {
                Step.Value = StoryComment.EMPTY;
            }
        }
        else if (option != 0)
        {
            if (Step.Value.State == StorySequenceState.OPTIONS)
            {
                switch (option)
                {
                    case 1:
                        Step.Value = DialogueOptions[0].Item2;
                        break;
                    case 2:
                        Step.Value = DialogueOptions[1].Item2;
                        break;
                    case 3:
                        Step.Value = DialogueOptions[2].Item2;
                        break;
                    default:
                        // Only 1 to 3 are valid, and index option minus 1 must exist in
                        // DialogueOptions.
                        throw new System.SystemException("Invalid option index " + option + " for dialogue option.");
                }
            }
        }
        else if (option == 0)
        {
            // After any reply the first ending follows. With no endings the else branch sets
            // EMPTY.
            if (EndDialogue.Count > 0 && (Step.Value.State == StorySequenceState.REPLY1 || Step.Value.State == StorySequenceState.REPLY2 || Step.Value.State == StorySequenceState.REPLY3))
            {
                Step.Value = EndDialogue[0];
            }
            else
            {
                if (Step.Value.State == StorySequenceState.END1 && EndDialogue.Count > 1)
                {
                    Step.Value = EndDialogue[1];
                }
                else if (Step.Value.State == StorySequenceState.END2 && EndDialogue.Count > 2)
                {
                    Step.Value = EndDialogue[2];
                }
                else
                {
                    // Also reached with option 0 while at OPTIONS. For example, a state of OPTIONS
                    // fails both the reply test and the END tests, so the conversation ends
                    // without a reply.
                    Step.Value = StoryComment.EMPTY;
                }
            }
        }
    }
}
