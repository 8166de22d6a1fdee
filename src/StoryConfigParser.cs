/*
 * Builds story data from TSV resources. parseSequences turns each data row of a named resource
 * into a StorySequence, with dialogue and ending comments keyed from the row's ID. parse groups
 * the "storyconfig" rows by tier, then by NPC, and assembles each NPC's placements into an
 * NPCStorySequence by following numbered ID chains. parseOneOffs indexes the "introstories" rows
 * by ID. Enum.Parse throws on an unknown placement or character name, which aborts the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class StoryConfigParser
{
    public static Dictionary<int, List<NPCStorySequence>> parse()
    {
        List<StorySequence> parsedSequences = parseSequences("storyconfig");

        // The outer key is the tier. The inner dictionary keyed by NPC serves only to group rows,
        // and its Values become the tier's list. Every NPC in a tier needs at least one START,
        // MIDDLE, PRESTIGE and END row, because getNPCStorySequence calls First() for each
        // placement.
        Dictionary<int, List<NPCStorySequence>> tieredNPCStories =
               parsedSequences.
               GroupBy(s => s.Tier).
               ToDictionary(ss => ss.Key,
                          ss => ss.GroupBy(sss => sss.Npc).
                            ToDictionary(sss => sss.Key,
                                         sss => getNPCStorySequence(sss.Key, sss.ToList()))
                            .Values.ToList());

        return tieredNPCStories;
    }

    public static Dictionary<string, StorySequence> parseOneOffs()
    {
        List<StorySequence> parsedSequences = parseSequences("introstories");

        // ToDictionary throws an ArgumentException if two rows share an ID.
        Dictionary<string, StorySequence> parsedIntroSequences =
            parsedSequences.ToDictionary(ss => ss.id, ss => ss);

        return parsedIntroSequences;
    }

    private static List<StorySequence> parseSequences(string s)
    {
        IEnumerable<string[]> parsedLines = TSVParser.parser.parseResource(s);
        // Skip(1) drops the header row before each remaining row becomes one sequence.
        List<StorySequence> parsedSequences =
                parsedLines.
                Skip(1).
                Select(line =>
                {
                    // Column layout: 0 tier, 1 location, 2 NPC, 3 placement, 4 ID, 5 to 7 option
                    // flags, 8 to 10 ending speakers. Tier, location, NPC and ID fall back to
                    // TSVExtracting.toError, while the other cells fall back to empty or false.
                    int tier = line.asInt(0, TSVExtracting.toError<int>(line));
                    string npc = line.asString(2, TSVExtracting.toError<string>(line));
                    string location = line.asString(1, TSVExtracting.toError<string>(line));
                    string placementString = line.asString(3, _ => string.Empty);
                    // An empty cell becomes "NONE". Enum.Parse is case-sensitive here, so a name
                    // must match a StoryPlacement member exactly.
                    StoryPlacement placement = (StoryPlacement)System.Enum.Parse(typeof(StoryPlacement), string.IsNullOrEmpty(placementString) ? "NONE" : placementString);
                    string id = line.asString(4, TSVExtracting.toError<string>(line));
                    StoryComment start = new StoryComment(StorySequenceState.START, id, StoryCharacter.NPC);
                    bool option1 = line.asBool(5, _ => false);
                    bool option2 = line.asBool(6, _ => false);
                    bool option3 = line.asBool(7, _ => false);
                    string end1String = line.asString(8, _ => string.Empty);
                    // An empty speaker becomes NONE, and getEnding then leaves that ending out.
                    StoryCharacter end1 = (StoryCharacter)System.Enum.Parse(typeof(StoryCharacter), string.IsNullOrEmpty(end1String) ? "NONE" : end1String);
                    string end2String = line.asString(9, _ => string.Empty);
                    StoryCharacter end2 = (StoryCharacter)System.Enum.Parse(typeof(StoryCharacter), string.IsNullOrEmpty(end2String) ? "NONE" : end2String);
                    string end3String = line.asString(10, _ => string.Empty);
                    StoryCharacter end3 = (StoryCharacter)System.Enum.Parse(typeof(StoryCharacter), string.IsNullOrEmpty(end3String) ? "NONE" : end3String);

                    List<Tuple<StoryComment, StoryComment>> dialogue = getDialogue(id, option1, option2, option3);
                    List<StoryComment> ending = getEnding(id, end1, end2, end3);

                    return new StorySequence(tier, location, npc, placement, id, start, dialogue, ending);
                }).ToList();

        return parsedSequences;
    }

    private static NPCStorySequence getNPCStorySequence(string npc, List<StorySequence> l)
    {
        List<StorySequence> startL = getNPCStorySequenceForPlacement(l, StoryPlacement.START);
        List<StorySequence> middleL = getNPCStorySequenceForPlacement(l, StoryPlacement.MIDDLE);
        List<StorySequence> prestigeL = getNPCStorySequenceForPlacement(l, StoryPlacement.PRESTIGE);
        List<StorySequence> endL = getNPCStorySequenceForPlacement(l, StoryPlacement.END);

        // Location and greeting key both come from the first START sequence. For example, ID
        // "amy.1" gives the greeting key "amy.1.gr".
        string location = startL[0].Location;
        string greetingLocID = startL[0].id + ".gr";

        return new NPCStorySequence(npc, location, greetingLocID, startL, middleL, prestigeL, endL);
    }

    /// <summary>
    /// Takes the first row with the given placement, then follows the numbered ID chain, for
    /// example "amy.1" then "amy.2" then "amy.3", until no row has the next ID. The lookup searches
    /// all of this NPC's rows whatever their placement. First() throws InvalidOperationException if
    /// no row has the placement.
    /// </summary>
    private static List<StorySequence> getNPCStorySequenceForPlacement(List<StorySequence> ls, StoryPlacement sp)
    {
        List<StorySequence> npcSS = new List<StorySequence>();
        StorySequence first = ls.Where(ss => ss.Placement == sp).First();
        npcSS.Add(first);

        int i = 0;
        string nextID = getNextStorySequenceID(npcSS[i].id);
        StorySequence next = ls.Where(ss => ss.id == nextID).FirstOrDefault();
        while (next != null)
        {
            npcSS.Add(next);
            i++;
            nextID = getNextStorySequenceID(npcSS[i].id);
            next = ls.Where(ss => ss.id == nextID).FirstOrDefault();
        }

        return npcSS;
    }

    /// <summary>
    /// Increments the trailing number of a dotted ID. For example, "a.b.2" splits into a, b and 2,
    /// is rebuilt as "a.b" and becomes "a.b.3". If the last segment is not an integer above zero,
    /// as in "intro" (a single segment after Split) or "x.0", string.Empty is returned.
    /// </summary>
    private static string getNextStorySequenceID(string id)
    {
        string[] split = id.Split(".".ToCharArray());
        int count = -1;
        string ret = string.Empty;

        if (split.nonEmpty(split.Count() - 1) && int.TryParse(split[split.Count() - 1], out count) && count > 0)
        {
            ret = split[0];
            for (int c = 1; c < split.Count() - 1; c++)
            {
                ret += "." + split[c];
            }
            ret += "." + (count + 1);
        }

        return ret;
    }

    /// <summary>
    /// Each enabled flag adds a pair: the player's option line "&lt;id&gt;.oN" with state OPTIONS,
    /// and the NPC reply "&lt;id&gt;.rN" with state REPLYN. The list holds only the enabled
    /// options, kept in order 1, 2, 3.
    /// </summary>
    private static List<Tuple<StoryComment, StoryComment>> getDialogue(string id, bool o1, bool o2, bool o3)
    {
        List<Tuple<StoryComment, StoryComment>> dialogue = new List<Tuple<StoryComment, StoryComment>>();
        if (o1)
        {
            dialogue.Add(new Tuple<StoryComment, StoryComment>(new StoryComment(StorySequenceState.OPTIONS, id + ".o1", StoryCharacter.PLAYER),
                         new StoryComment(StorySequenceState.REPLY1, id + ".r1", StoryCharacter.NPC)));
        }
        if (o2)
        {
            dialogue.Add(new Tuple<StoryComment, StoryComment>(new StoryComment(StorySequenceState.OPTIONS, id + ".o2", StoryCharacter.PLAYER),
                         new StoryComment(StorySequenceState.REPLY2, id + ".r2", StoryCharacter.NPC)));
        }
        if (o3)
        {
            dialogue.Add(new Tuple<StoryComment, StoryComment>(new StoryComment(StorySequenceState.OPTIONS, id + ".o3", StoryCharacter.PLAYER),
                         new StoryComment(StorySequenceState.REPLY3, id + ".r3", StoryCharacter.NPC)));
        }

        return dialogue;
    }

    /// <summary>
    /// Each ending whose speaker is not NONE adds a comment keyed "&lt;id&gt;.eN", with state ENDN
    /// and that speaker, kept in order 1, 2, 3.
    /// </summary>
    private static List<StoryComment> getEnding(string id, StoryCharacter e1, StoryCharacter e2, StoryCharacter e3)
    {
        List<StoryComment> ending = new List<StoryComment>();
        if (e1 != StoryCharacter.NONE)
        {
            ending.Add(new StoryComment(StorySequenceState.END1, id + ".e1", e1));
        }
        if (e2 != StoryCharacter.NONE)
        {
            ending.Add(new StoryComment(StorySequenceState.END2, id + ".e2", e2));
        }
        if (e3 != StoryCharacter.NONE)
        {
            ending.Add(new StoryComment(StorySequenceState.END3, id + ".e3", e3));
        }

        return ending;
    }

}
