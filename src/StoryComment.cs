/// <summary>
/// One line of story dialogue: the sequence state it belongs to, a localisation key and its
/// speaker, plus localized text and talk-animation settings filled in later by SetupTalkAnimation.
/// EMPTY, with state NONE, marks no active line.
/// </summary>
public class StoryComment
{
    public StorySequenceState State;
    public string LocID;
    public StoryCharacter Character;

    public string LocalizedComment;
    public float TalkAnimationLength = 1.0f;
    public string TalkAnimationSound = "Gibberish";

    public static StoryComment EMPTY = new StoryComment(StorySequenceState.NONE, string.Empty, StoryCharacter.NONE);

    public StoryComment(StorySequenceState sss, string c, StoryCharacter sc)
    {
        State = sss;
        LocID = c;
        Character = sc;
    }

    public void SetupTalkAnimation(string localisedString, float length, string sound)
    {
        LocalizedComment = localisedString;
        TalkAnimationLength = length;
        TalkAnimationSound = sound;
    }
}
