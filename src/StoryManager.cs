/*
 * Drives the story dialogue screen and the main quest banner from the reactive streams of the
 * story service and player data. Start wires three independent bindings: the banner, the dialogue
 * UI for each started story, and the popup for newly discovered NPCs. When a story starts, the NPC
 * avatar is spawned at once and the dialogue items are built one frame later; each story step then
 * switches the talking and listening animations and the voice audio of both avatars. The spawned
 * dialogue items, the scene NPC avatar and the current audio clip are shared between these
 * bindings and are released when the story ends or the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class StoryManager : MonoBehaviour
{
    [Inject]
    private StoryService storyService;
    [Inject]
    private GameInstantiator instantiator;
    [Inject]
    private PlayerData player;
    [Inject]
    private AvatarAssetManager avatarAssetManager;
    [Inject]
    private GameSettings settings;
    [Inject]
    private LocalizationService loc;
    [Inject]
    private UIState uIState;
    [Inject]
    private AvatarRenderService agentRenderService;

    [SerializeField]
    private GameObject StoryItemPlayerPrefab;
    [SerializeField]
    private GameObject StoryItemNPCPrefab;
    [SerializeField]
    private GameObject StoryOptionPrefab;
    [SerializeField]
    private Transform StoryOptionNode;
    [SerializeField]
    private GameObject StoryHirePrefab;
    [SerializeField]
    private Transform StoryItemPlayerNode;
    [SerializeField]
    private Transform StoryItemNPCNode;
    [SerializeField]
    private Animator SceneAnimator;
    [SerializeField]
    private AvatarManager AvatarManager;
    [SerializeField]
    private Transform NpcContainer;
    [SerializeField]
    private GameObject StoryAvailHUDIndicator;
    [SerializeField]
    private Transform NpcUnlockedNode;
    [SerializeField]
    private Button NPCUnlockedButton;
    [SerializeField]
    private Text NPCUnlockedNameText;
    [SerializeField]
    private Text MainQuestText;
    [SerializeField]
    private Text MainQuestCooldownText;
    [SerializeField]
    private Image QuestNPCImage;

    [SerializeField]
    private Button DBGButton;

    /// <summary>
    /// Next story to point the player at, or StorySequence.EMPTY; built in
    /// bindMainQuestBannerCommon and reused by the post-tutorial banner.
    /// </summary>
    private IObservable<StorySequence> m_mainQuestStorySequence;
    /// <summary>
    /// Holds the last non-empty main-quest NPC, so it keeps its value while the quest sequence is
    /// EMPTY.
    /// </summary>
    private ReactiveProperty<string> m_mainQuestNPC;

    /// <summary>
    /// Every dialogue object spawned for the current story, so cleanUpStoryElements can destroy
    /// them all at once.
    /// </summary>
    private List<GameObject> m_currentStoryItems = new List<GameObject>();
    /// <summary>
    /// Name of the comment audio event now playing; empty means nothing needs stopping.
    /// </summary>
    private string m_currentAudioClip = string.Empty;

    /// <summary>
    /// Avatar of the NPC in the current story scene; the animation methods dereference it, so it
    /// must be set before any step arrives.
    /// </summary>
    private OtherAvatarController m_npc;
    /// <summary>
    /// Avatar shown in the NPC-discovered popup, kept until the popup's button releases it.
    /// </summary>
    private OtherAvatarController m_unlockedNpc;
    private GameObject m_currQuestNpc;

    /// <summary>
    /// Seconds the player's short reply plays before the reply step's own animations begin.
    /// </summary>
    private const float REPLYPAUSE = 1.0f;

    public StoryManager()
    {
    }

    private void Start()
    {
        DBGButton.gameObject.SetActive(false);

        // In debug builds the hidden button pushes true into the service's skip subject;
        // setupStorySequence shows it and the end of a story hides it again.
        if (settings.DebugBuild)
        {
            DBGButton.OnClickAsObservable().Subscribe(_ =>
            {
                storyService.DBGSKIP.OnNext(true);
            }).AddTo(this);
        }

        // Must run first, because it creates m_mainQuestNPC, which the tutorial banner binding
        // writes to.
        bindMainQuestBannerCommon();
        bindStorySequenceUI();
        bindNPCDiscoveredPopup();
    }

    private void bindTutorialMainQuestBanner()
    {
        // Completes on the first positive prestige count and ends the tutorial banner below.
        IObservable<int> prestigeDone = player.PrestigesDone
            .Where(pg => { return pg > 0; })
            .Take(1);

        // Assigns a fixed NPC name as the tutorial quest NPC, so the picture subscription loads
        // that NPC's texture.
        m_mainQuestNPC.Value = "Luna";

        // Three sources feed one level-like number: the level itself once it reaches 20, a single
        // 20 when the tutorial ends below level 20 with no prestige, and a single 120 when the
        // prestige-available story is first seen below level 120. Example: level 85 emits 85,
        // which getTutorialMainQuestString turns into the reach-level-120 text.
        player.Level.LevelNumber
            .Where(l => { return l >= 20; })
            .Merge(
            player.TutorialStep
            .Where(step => { return step == TutorialService.end && player.Level.LevelNumber.Value < 20 && player.PrestigesDone.Value == 0; })
            .Select(_ => { return 20L; })
            .Take(1)
            .Merge(

            player.StoriesSeen.ObserveAdd()
            .Where(added => { return added.Value == "Story.prestigeavailable" && player.Level.LevelNumber.Value < 120; })
            .Select(_ => { return 120L; })
            .Take(1)
            )
            )
            .Select<long, string>(l => { return getTutorialMainQuestString(l); })
            .TakeUntil(prestigeDone)
            .SubscribeToText(MainQuestText)
            .AddTo(this);
    }

    /// <summary>
    /// An empty or null NPC clears the picture; otherwise the texture is requested asynchronously
    /// and applied in the callback.
    /// </summary>
    private void addNPCToMainQuest(string npc)
    {
        if (!string.IsNullOrEmpty(npc))
        {
            agentRenderService.GetTextureForNPCAgentAsync(npc, null, SetQuestNPCTexture);
        }
        else
        {
            SetQuestNPCTexture(null);
        }
    }

    /// <summary>
    /// A fresh copy of the material is assigned each time, so the texture change touches only this
    /// image and not the material it started from. A null texture leaves the copy with no main
    /// texture.
    /// </summary>
    private void SetQuestNPCTexture(Texture tex)
    {
        var newMaterial = new Material(QuestNPCImage.material);
        newMaterial.SetTexture("_MainTex", tex);
        QuestNPCImage.material = newMaterial;
    }

    /// <summary>
    /// Maps a level to the next tutorial goal. From 120 up the stream-complete text is shown, from
    /// 80 the goal is 120, from the first skill unlock level the goal is 80, and below it the goal
    /// is that unlock level.
    /// </summary>
    private string getTutorialMainQuestString(long l)
    {
        string retVal = string.Empty;
        if (l >= 120)
        {
            retVal = loc.Text("Mainquest.tutorial.completestream");
        }
        else if (l >= 80)
        {
            retVal = loc.Text("Mainquest.reachLevel", 120.ToString());
        }
        else if (l >= settings.SkillUnlockLevels[0])
        {
            retVal = loc.Text("Mainquest.reachLevel", 80.ToString());
        }
        else
        {
            retVal = loc.Text("Mainquest.reachLevel", settings.SkillUnlockLevels[0].ToString());
        }

        return retVal;
    }

    private void bindMainQuestBannerCommon()
    {
        // Priority is the current NPC story's next sequence, then the first start of a story on
        // another location, then one on this location; each later CombineLatest only fills in when
        // the earlier result is still EMPTY. Passing true to ObserveCountChanged emits the current
        // count at once, so the chain produces a value without waiting for a new story to be seen.
        m_mainQuestStorySequence = storyService.CurrentNPCStory
            .CombineLatest(player.StoriesSeen.ObserveCountChanged(true), (current, _) => { return current; })
            .Select(current =>
            {
                return current == NPCStorySequence.EMPTY ? StorySequence.EMPTY : current.GetNextStorySequence(player.StoriesSeen);
            })
            .CombineLatest(storyService.StoriesOnOtherLocations, (nextStory, avail) =>
        {
            return nextStory == StorySequence.EMPTY && avail.Count() > 0 ? avail.First().Start[0] : nextStory;
        })
        .CombineLatest(storyService.StoriesOnThisLocation, (nextStory, avail) =>
        {
            return nextStory == StorySequence.EMPTY && avail.Count() > 0 ? avail.First().Start[0] : nextStory;
        })
        .DistinctUntilChanged();

        // EMPTY sequences are dropped and repeated NPC names suppressed, so the picture only
        // reloads when the quest NPC actually changes.
        m_mainQuestNPC = m_mainQuestStorySequence
            .Where(mqss => { return mqss != StorySequence.EMPTY; })
            .Select(mqss => { return mqss.Npc; })
            .DistinctUntilChanged()
            .ToReactiveProperty();

        // Two frames of delay before loading the NPC picture.
        m_mainQuestNPC
            .DelayFrame(2)
            .Subscribe(mqnpc => { addNPCToMainQuest(mqnpc); })
            .AddTo(this);

        // The post-tutorial banner and the story indicator are bound on the first positive
        // prestige count. The tutorial banner is only bound when the count is zero at this point.
        player.PrestigesDone
            .Where(pg => { return pg > 0; })
            .Take(1)
            .Subscribe(_ =>
            {
                bindStoryAvailIndicator();
                bindMainQuestBannerAfterTutorial();
            })
            .AddTo(this);

        if(player.PrestigesDone.Value == 0)
        {
            bindTutorialMainQuestBanner();
        }
    }

    private void bindMainQuestBannerAfterTutorial()
    {
        // Re-evaluated on each change of the quest sequence and each cooldown toggle; the combined
        // cooldown value is ignored and read directly from StoryCooldownOn.Value inside.
        m_mainQuestStorySequence
            .CombineLatest(storyService.StoryCooldownOn, (mqss, _) => { return mqss; })
            .DelayFrame(1)
            .Subscribe(ss =>
            {
                QuestNPCImage.gameObject.SetActive(true);
                // To-be-continued means no story, no cooldown running and no NPC stories for the
                // next story tier. When neither this nor a story applies, the cooldown text
                // replaces the quest text.
                bool toBeContinued = ss == StorySequence.EMPTY && !storyService.StoryCooldownOn.Value && !storyService.NPCStories.ContainsKey(player.StoryTier.Value + 1);
                bool hasStory = ss != StorySequence.EMPTY;
                bool showMQText = hasStory || toBeContinued;

                MainQuestText.gameObject.SetActive(showMQText);
                MainQuestCooldownText.gameObject.SetActive(!showMQText);

                string mqts = string.Empty;

                if(hasStory)
                {
                    // Stories in the player's location get text chosen by placement; a story
                    // elsewhere names the location instead. A placement outside the four cases
                    // leaves the text empty.
                    if(ss.Location == player.Location.Value)
                    {
                        switch(ss.Placement)
                        {
                            case StoryPlacement.START:
                                mqts = loc.Text("Mainquest.start.sameLocation", loc.Text("Agents." + ss.Npc));
                                break;
                            case StoryPlacement.MIDDLE:
                                mqts = loc.Text("Mainquest.reachLevel", 80.ToString());
                                break;
                            case StoryPlacement.PRESTIGE:
                                mqts = loc.Text("Mainquest.prestige", loc.Text("Agents." + ss.Npc));
                                break;
                            case StoryPlacement.END:
                                mqts = loc.Text("Mainquest.end");
                                break;
                        }
                    }
                    else
                    {
                        mqts = loc.Text("Mainquest.start.differentLocation", loc.Text("Locations." + ss.Location));
                    }
                }
                else if (toBeContinued)
                {
                    // The NPC picture is hidden only in the to-be-continued case; every other
                    // emission shows it again at the top.
                    mqts = loc.Text("Mainquest.toBeContinued");
                    QuestNPCImage.gameObject.SetActive(false);
                }
                
                MainQuestText.text = mqts;
            })
            .AddTo(this);

        // Cooldown seconds become localized text; DistinctUntilChanged skips writes when the
        // formatted string is unchanged.
        player.StoryCooldown
            .Select(scd => { return loc.Text("Mainquest.cooldown", HudManager.formatSeconds(scd)); })
            .DistinctUntilChanged()
            .SubscribeToText(MainQuestCooldownText)
            .AddTo(this);
    }

    private void bindStorySequenceUI()
    {
        // The dialogue is built one frame after the start, while the avatar subscription below
        // runs immediately, so m_npc is set before the step animations need it.
        storyService.StoryStarted
            .DelayFrame(1)
            .Subscribe(css =>
            {
                setupStorySequence(css);
            })
            .AddTo(this);

        // Sequel sequences skip avatar setup and keep the NPC already in the scene.
        storyService.StoryStarted
            .Where(started => { return !started.SequelStorySequence; })
            .Subscribe(started =>
            {
                setupStoryAvatar(started);
            })
            .AddTo(this);

        // EMPTY end notifications are ignored, so only a real story end clears the UI and sends
        // the NPC out.
        storyService.StoryEnded
            .Where(se => { return se != StorySequence.EMPTY; })
            .Subscribe(_ =>
        {
            DBGButton.gameObject.SetActive(false);
            cleanUpStoryElements();

            // The leaving NPC is released only after a one-second wait, so the exit animation can
            // play first; m_npc may hold the next story's NPC by then.
            if (m_npc != null)
            {
                var npc = m_npc;
                SceneAnimator.SetTrigger("NPCExit");
                m_npc.StopAnimation();

                Observable.Timer(TimeSpan.FromSeconds(1))
                    .Subscribe(__ =>
                    {
                        avatarAssetManager.ReleaseAvatar(npc);
                        if (m_npc == npc) m_npc = null;
                    })
                    .AddTo(this);
            }
        })
        .AddTo(this);
    }

    private void bindNPCDiscoveredPopup()
    {
        storyService.NPCDiscovered.Subscribe(npc =>
        {
            // The popup avatar is kept in m_unlockedNpc until the button releases it. A second
            // discovery before that click releases the first one.
            if (m_unlockedNpc != null) avatarAssetManager.ReleaseAvatar(m_unlockedNpc);
            m_unlockedNpc = avatarAssetManager.GetNpcAvatar(
                avatarAssetManager.GetAvatarForNpc(npc),
                false,
                "ui",
                0,
                NpcUnlockedNode,
                "Tutorial_Avatar00",
                "Nightclub_1_Idle3");
            NPCUnlockedNameText.text = loc.Text("Agents." + npc);
            uIState.MenuOpen.Value = Menu.AgentUnlockedPopup;
        })
        .AddTo(this);

        NPCUnlockedButton.OnClickAsObservable().Subscribe(_ =>
        {
            // Closing the popup opens the agents menu as parent and releases the popup avatar.
            uIState.ParentMenuOpen.Value = Menu.Agents;
            uIState.MenuOpen.Value = Menu.None;
            avatarAssetManager.ReleaseAvatar(m_unlockedNpc);
            m_unlockedNpc = null;
        })
        .AddTo(this);
    }

    /// <summary>
    /// The HUD marker is active only when there is no current NPC story and at least one story
    /// waits on another location.
    /// </summary>
    private void bindStoryAvailIndicator()
    {
        storyService.CurrentNPCStory
            .Select(current => { return current != NPCStorySequence.EMPTY; })
            .CombineLatest(storyService.StoriesOnOtherLocations, (c, caa) => { return !c && caa.Count() > 0; })
            .SubscribeToActive(StoryAvailHUDIndicator)
            .AddTo(this);
    }

    private void setupStoryAvatar(StorySequence ss)
    {
        // Spawns the NPC under NpcContainer and plays its entrance, clearing the wardrobe exit
        // flag first.
        m_npc = avatarAssetManager.GetNpcAvatar(avatarAssetManager.GetAvatarForNpc(ss.Npc), false, null, 0, this.NpcContainer);

        SceneAnimator.SetBool("WardrobeExit", false);
        SceneAnimator.SetTrigger("NPCEnter");

        AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceStart", AUDIOEVENTACTION.Play));
    }

    /// <summary>
    /// Builds the whole dialogue at once: one opening NPC comment, then for each option an option
    /// button plus the NPC's reply comment, then the end dialogue. Example: three options and two
    /// end lines give 1 + 3×2 + 2 = 9 tracked items.
    /// </summary>
    private void setupStorySequence(StorySequence ss)
    {
        // Previous story items are destroyed first, so items from two stories never mix.
        cleanUpStoryElements();

        if (settings.DebugBuild)
        {
            DBGButton.gameObject.SetActive(true);
        }

        GameObject dialogueStart = instantiator.Instantiate(StoryItemNPCPrefab);
        dialogueStart.GetComponent<CommentItem>().SetupStoryComment(ss, ss.Start, 0f, 2f);
        dialogueStart.transform.SetParent(StoryItemNPCNode, false);

        m_currentStoryItems.Add(dialogueStart);

        // Options are numbered from 1; entry i uses DialogueOptions[i - 1], whose first item
        // labels the button and whose second is the NPC reply.
        for (int i = 1; i <= ss.DialogueOptions.Count; i++)
        {
            if(ss.Placement == StoryPlacement.MIDDLE || ss.id == "Story.hireluna.2")
            {
                // && binds tighter than ||, so this is true for the last middle step of the
                // current NPC story, or for the one named sequence whatever the current story is.
                // The hire prefab is used only when the story's NPC also has an undiscovered agent
                // state.
                bool isLastStoryStepForNPCStory = storyService.CurrentNPCStory.Value != NPCStorySequence.EMPTY && storyService.CurrentNPCStory.Value.Middle.Last().id == ss.id || ss.id == "Story.hireluna.2";
                AgentState agentState = player.AgentStates.FirstOrDefault(ags => { return ags.Agent.id == ss.Npc; });
                if (isLastStoryStepForNPCStory && agentState != null && !agentState.Discovered.Value)
                {
                    setupOptionItem(StoryHirePrefab, ss, i);
                }
                else
                {
                    setupOptionItem(StoryOptionPrefab, ss, i);
                }
            }
            else
            {
                setupOptionItem(StoryOptionPrefab, ss, i);
            }

            GameObject dialogueReplyOption = instantiator.Instantiate(StoryItemNPCPrefab);
            dialogueReplyOption.GetComponent<CommentItem>().SetupStoryComment(ss, ss.DialogueOptions[i - 1].Item2,
                1f,
                1.5f);
            dialogueReplyOption.transform.SetParent(StoryItemNPCNode, false);
            m_currentStoryItems.Add(dialogueReplyOption);
        }

        for (int i = 1; i <= ss.EndDialogue.Count; i++)
        {
            // Each end line goes to the player or NPC column depending on its speaker; any speaker
            // other than the NPC counts as the player.
            GameObject itemToInstantiate = ss.EndDialogue[i - 1].Character != StoryCharacter.NPC ? StoryItemPlayerPrefab : StoryItemNPCPrefab;
            Transform wrapperToSetParent = ss.EndDialogue[i - 1].Character != StoryCharacter.NPC ? StoryItemPlayerNode : StoryItemNPCNode;
            GameObject dialogueReply = instantiator.Instantiate(itemToInstantiate);
            dialogueReply.GetComponent<CommentItem>().SetupStoryComment(ss, ss.EndDialogue[i - 1], 0f, 1.5f);
            dialogueReply.transform.SetParent(wrapperToSetParent, false);
            m_currentStoryItems.Add(dialogueReply);
        }

        bindAnimationsForStory(ss, dialogueStart);
    }

    private void setupOptionItem(GameObject prefab, StorySequence ss, int i)
    {
        GameObject dialogueOption = instantiator.Instantiate(prefab);
        // The button gets the 1-based option index.
        dialogueOption.GetComponent<StoryOptionItem>().Setup(ss, ss.DialogueOptions[i - 1].Item1, i);
        dialogueOption.transform.SetParent(StoryOptionNode, false);
        m_currentStoryItems.Add(dialogueOption);
    }

    private void bindAnimationsForStory(StorySequence ss, GameObject start)
    {
        // Steps in state NONE are skipped, and the subscription ends when any story ends or when
        // the start item is destroyed by cleanup.
        ss.Step.Where(step => { return step.State != StorySequenceState.NONE; }).TakeUntil(storyService.StoryEnded).Subscribe(step =>
        {
            if (step.State == StorySequenceState.OPTIONS)
            {
                bindAnimationForOptionsStep(start);
            }
            else if(step.State == StorySequenceState.REPLY1 || step.State == StorySequenceState.REPLY2 || step.State == StorySequenceState.REPLY3)
            {
                bindAnimationForReplyStep(ss, step, start);
            }
            else
            {
                bindAnimationsForStep(ss, step, start);
            }
        })
        .AddTo(start);
    }

    private void bindAnimationsForStep(StorySequence ss, StoryComment step, GameObject g)
    {
        // The speaker talks and the other avatar listens. Example: an NPC line gives NPC_Talking
        // with Avatar_Listening; a player line gives NPC_Listening with Avatar_Talking. Two steps
        // get their own NPC handling: one plays a skill animation, the other leaves the NPC's
        // animation unchanged.
        string npcTrigger = step.Character != StoryCharacter.NPC ? "NPC_Listening" : "NPC_Talking";

        if (step.LocID == "Story.skillintro.e1")
        {
            npcTrigger = "Nightclub_1_Skill1";
        }
        else if(step.LocID == "Story.skillintro.e2")
        {
            npcTrigger = string.Empty;
        }

        string playerTrigger = step.Character != StoryCharacter.NPC ? "Avatar_Talking" : "Avatar_Listening";

        if (!string.IsNullOrEmpty(npcTrigger))
        {
            m_npc.TriggerAnimation(npcTrigger, true);
        }

        if (!string.IsNullOrEmpty(playerTrigger))
        {
            AvatarManager.TriggerPlayerAvatarClip(playerTrigger, true);
        }

        // The voice uses the speaker's avatar, so gender and voice style follow whoever speaks.
        triggerCommentAudio(step.Character != StoryCharacter.NPC ? player.Avatar : m_npc.avatar, step.TalkAnimationSound);

        // Emits as soon as the sequence moves to another step, cancelling the timer below so a
        // stale timeout cannot override the new step's animations.
        IObservable<bool> otherSequenceStarted = ss.Step
            .Where(s => { return s != step; })
            .Select(_ => { return false; });

        Observable.Timer(TimeSpan.FromSeconds(step.TalkAnimationLength))
            .TakeUntil(otherSequenceStarted)
            .Subscribe(_ =>
        {
            stopCurrentCommentAudio();

            // After the talk length the NPC returns to listening only after an ordinary NPC line;
            // otherwise, including after the skill animation, the player avatar is set to
            // listening.
            if(step.Character == StoryCharacter.NPC && npcTrigger != "Nightclub_1_Skill1")
            {
                m_npc.TriggerAnimation("NPC_Listening", true);
            }
            else
            {
                AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);
            }
        })
        .AddTo(g);
    }

    /// <summary>
    /// While options are offered both avatars listen and any comment audio stops.
    /// </summary>
    private void bindAnimationForOptionsStep(GameObject g)
    {
        m_npc.TriggerAnimation("NPC_Listening", true);
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);
        stopCurrentCommentAudio();
    }

    /// <summary>
    /// The player first delivers the chosen option with short gibberish, then after REPLYPAUSE the
    /// reply step's normal animations start.
    /// </summary>
    private void bindAnimationForReplyStep(StorySequence ss, StoryComment step, GameObject g)
    {
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Talking", true);
        m_npc.TriggerAnimation("NPC_Listening", true);

        triggerCommentAudio(player.Avatar, "GibberishShort");

        Observable.Timer(TimeSpan.FromSeconds(REPLYPAUSE))
            .Subscribe(__ =>
        {
            bindAnimationsForStep(ss, step, g);
        }).AddTo(g);
    }

    private void triggerCommentAudio(Avatar avatar, string commentSound)
    {
        stopCurrentCommentAudio();

        // Builds the event name from sound, gender and numeric voice style. Example:
        // "GibberishShort" for a female avatar with style 2 gives "GibberishShortFemaleStyle2".
        string gender = avatar.gender == Avatar.Gender.FEMALE ? "Female" : "Male";
        m_currentAudioClip = commentSound + gender + "Style" + (int)avatar.voiceStyle;
        AudioController.Instance.QueueEvent(new AudioEvent(m_currentAudioClip, AUDIOEVENTACTION.Play));
    }

    private void stopCurrentCommentAudio()
    {
        if (!string.IsNullOrEmpty(m_currentAudioClip))
        {
            AudioController.Instance.QueueEvent(new AudioEvent(m_currentAudioClip, AUDIOEVENTACTION.Stop));
            m_currentAudioClip = string.Empty;
        }
    }

    private void cleanUpStoryElements()
    {
        for(int i = 0; i < m_currentStoryItems.Count; i++)
        {
            // Each item is destroyed through DestroyAndNotify before the list is emptied.
            m_currentStoryItems[i].DestroyAndNotify();
        }
        m_currentStoryItems.Clear();
    }
}
