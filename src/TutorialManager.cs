/*
 * Drives a step-by-step onboarding sequence from the player's saved tutorial step. Start
 * subscribes to player.TutorialStep, and each value it publishes goes to TutorialStep, which
 * removes the current comment bubble and runs that step's handler. Some handlers only open a menu
 * and wait on one reactive condition. Others are coroutines that play scripted dialogue: comments,
 * NPC and avatar clips, audio and two-choice prompts. Each handler ends by calling
 * NextTutorialStep, and its subscriptions stop once the step changes, so a stale wait cannot
 * advance a later step. The m_comment, m_option1, m_option2 and npc fields are shared by all
 * handlers and replaced as the dialogue moves on.
 */
using System;
using System.Collections;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Zenject;

public class TutorialManager : MonoBehaviour
{
    #region Inject

    /// <summary>
    /// Injected services. Steps read and change player, uiState and the reward, tapping, skill and
    /// level state through them.
    /// </summary>
    [Inject] PlayerData player;
    [Inject] TutorialService tutorialService;
    [Inject] GameService game;
    [Inject] UIState uiState;
    [Inject] GameInstantiator instantiator;
    [Inject] RewardService rewards;
    [Inject] FacebookService facebook;
    [Inject] PlayFabClient playfab;
    [Inject] LevelRunner levelRunner;
    [Inject] GameSettings settings;
    [Inject] TappingService tappingService;
    [Inject] FametubeService fametubeService;
    [Inject] LocalizationService loc;
    [Inject] SkillRunner skills;

    #endregion

    #region SerializeFields

    /// <summary>
    /// Comment bubble prefabs with different pointer directions. The Transform nodes below are the
    /// screen anchors that bubbles are parented to.
    /// </summary>
    [SerializeField] GameObject CommentItemPointingLeft;
    [SerializeField] GameObject CommentItemPointingRight;
    [SerializeField] GameObject CommentItemPointingDown;
    [SerializeField] Transform TopLeftNode;
    [SerializeField] Transform TopRightNode;
    [SerializeField] Transform BottomLeftNode;
    [SerializeField] Transform TopLeftEdgeNode;
    [SerializeField] Transform AvatarCenterNoZoom;
    [SerializeField] Button AccountCreationButton;
    /// <summary>
    /// Emitted in bursts of 8 while the superstar hands over gems.
    /// </summary>
    [SerializeField] ParticleSystem GemParticles;
    [SerializeField] AvatarManager AvatarManager;
    [SerializeField] FametubeManager FametubeManager;
    [SerializeField] Animator SceneContentAnimator;
    /// <summary>
    /// Pre-filled with the player's Facebook name during account creation.
    /// </summary>
    [SerializeField] InputField NameInputField;
    [SerializeField] Text GemWalletText;
    /// <summary>
    /// Used only for the nine-particle like burst in WaitForEnoughLikes.
    /// </summary>
    [SerializeField] ParticleSystem LikeStreamParticles;

    [SerializeField] GameObject StoryOptionPrefab;
    [SerializeField] Transform StoryOptionTransform;

    #endregion
    
    /// <summary>
    /// The single comment bubble on screen. Coroutines poll its Showing flag to know when the
    /// player has dismissed it, and InstantiateTutorialComment and TutorialStep destroy it before
    /// it is replaced.
    /// </summary>
    CommentItem m_comment;
    /// <summary>
    /// The two answer buttons of a dialogue choice. Each is replaced, not reused, when a new choice
    /// is shown.
    /// </summary>
    StoryOptionItem m_option1;
    StoryOptionItem m_option2;
    /// <summary>
    /// The superstar NPC avatar. It is null when none is on screen and is shared by the two
    /// superstar steps and DisposeSuperstar.
    /// </summary>
    OtherAvatarController npc;

    /// <summary>
    /// Wires the step dispatcher and a few one-time scene animation triggers. Every subscription is
    /// bound to this component's lifetime through AddTo(this).
    /// </summary>
    void Start()
    {
        // Every published step value re-enters TutorialStep, including the value set by a
        // handler's own NextTutorialStep call, so the whole tutorial is a chain of these
        // dispatches.
        player.TutorialStep
    .Subscribe(step=>TutorialStep(step)).AddTo(this);

        // A skip is handled only once. It jumps straight to the end step, closes both menu layers,
        // stops the step coroutine that is still waiting and removes the superstar NPC if one is
        // on screen.
        tutorialService.SkippedTutorial
               .Where(s=>s)
               .Take(1)
               .Subscribe(_=>{
                   // Setting the end step dispatches TutorialStep, which runs TutorialCompleted.
                   // StopAllCoroutines then ends any dialogue coroutine that would otherwise keep
                   // spawning comments after the skip.
                   player.TutorialStep.Value = TutorialService.end;
                   uiState.ParentMenuOpen.Value = Menu.None;
                   uiState.MenuOpen.Value = Menu.None;
                   StopAllCoroutines();
                   DisposeSuperstar();
               }).AddTo(this);

        // play initial avatar animation for tutorial
        uiState.MenuOpen
               .Where(m=> m == Menu.CharacterCreation)
               .Take(1)
               .Subscribe(_=> SceneContentAnimator.SetTrigger("SceneInCharacterCreation"))
               .AddTo(this);

        // Pairwise emits only from the second value onward. The trigger fires the first time the
        // menu changes away from PrestigeGoLive, whatever the next menu is.
        uiState.MenuOpen.Pairwise()
               .Where(p=> p.Previous == Menu.PrestigeGoLive)
               .Take(1)
               .Subscribe(_=>SceneContentAnimator.SetTrigger("SceneIdle"))
               .AddTo(this);
    }
    
    /// <summary>
    /// Dispatches one tutorial step. The open comment is destroyed first, so a bubble from the
    /// previous step never lingers. Steps whose value matches no case do nothing and stay where
    /// they are until something else changes the step.
    /// </summary>
    void TutorialStep(int step)
    {
        // This covers comments created by the public Lets* methods as well, not only by step
        // handlers.
        if(m_comment != null)
        {
            m_comment.gameObject.DestroyAndNotify();
        }

        // Coroutine handlers are started here. The plain handlers only register subscriptions and
        // return at once.
        switch(step)
        {
            case TutorialService.createCharacter:
                WaitForCreateCharacter(step);
                break;
            case TutorialService.goLive:
                WaitForSelectLocation(step);
                break;
            case TutorialService.firstInteractionWithSuperstar:
                StartCoroutine(WaitForSuperstarGems(step));
                break;
            case TutorialService.enterWardrobe:
                WaitForEnterWardrobe(step);
                break;
            case TutorialService.buyClothes:
                WaitForBuyClothes(step);
                break;
            case TutorialService.exitWardrobe:
                WaitForExitWardrobe(step);
                break;
            case TutorialService.megaStarIntro:
                StartCoroutine(WaitForMegaStarIntro(step)); 
                break;
            case TutorialService.enterFametube:
                WaitForEnterFametube(step);
                break;
            case TutorialService.createFametubeAccount:
                WaitForCreateFametubeAccount(step);
                break;
            case TutorialService.startStream1:
                WaitForStartStream(step);
                break;
            case TutorialService.firstLikesComment:
                StartCoroutine(WaitForLikesComment(step));
                break;
            case TutorialService.enoughLikes:
                StartCoroutine(WaitForEnoughLikes(step));
                break;
            case TutorialService.enoughCoins:
                StartCoroutine(WaitForEnoughCoins(step));
                break;
            case TutorialService.tapInvestCommentPrompt:
                StartCoroutine(WaitForTapInvestComment(step));
                break;
            case TutorialService.enterAgentsMenu:
                WaitForEnterAgentsMenu(step);
                break;           
            case TutorialService.investInTap:
                WaitForTapInvestment(step);
                break;
            case TutorialService.empty:
                EmptyStep(step);
                break;  
            case TutorialService.afterTapInvest:
                StartCoroutine(WaitForLikesAfterTapInvest(step));
                break;
            case TutorialService.timeLineIntro:
                StartCoroutine(WaitForTimeLineIntro(step));
                break;
            case TutorialService.lunaDiscovered:
                WaitForLunaDiscovered(step);
                break;
            case TutorialService.agentUnlocked:
                WaitForAgentUnlock(step);
                break;
            case TutorialService.skillActive:
                WaitForActivateSkill(step);
                break;
            case TutorialService.end:
                TutorialCompleted();
                break;
        }
    }

    /// <summary>
    /// The single advance point used by every handler. The service is expected to move
    /// player.TutorialStep forward, which calls TutorialStep again through the Start subscription.
    /// </summary>
    public void NextTutorialStep()
    {
       tutorialService.NextTutorialStep();
    }

    /// <summary>
    /// Public reminder bubbles that do not depend on the current step. Each replaces whatever
    /// comment is showing and hides on its own, because waitForTap is false.
    /// </summary>
    public void LetsBuyClothesComment()
    {
        var c = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftEdgeNode,
            loc.Text("Tutorial.comment.remindbuy"),
            show: true, waitForTap: false
        );
        c.TriggerCommentAudio(player.Avatar, "GibberishLong");
    }

    public void LetsLevelupComment()
    {
        var c = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.weneedtolevelup"),
            show: true, waitForTap: false
        );
        c.TriggerCommentAudio(player.Avatar, "GibberishLong");
    }

    public void LetsHireFirstAgent()
    {
        var c = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.weneedtohireluna"),
            show: true, waitForTap: false
        );
        c.TriggerCommentAudio(player.Avatar, "GibberishLong");
    }

    /// <summary>
    /// Can be called more than once: the null check and the reset make later calls do nothing. Used
    /// by the skip handler and at the end of the mega star intro.
    /// </summary>
    public void DisposeSuperstar()
    {
        if(npc != null)
        {
            AvatarManager.DisposeAvatar(npc);
            npc = null;
        }
    }
    
    #region Steps
    /// <summary>
    /// First step. It opens character creation and advances as soon as MenuOpen returns to None,
    /// which means the creation screen was closed.
    /// </summary>
    void WaitForCreateCharacter(int step)
    {
        uiState.MenuOpen.Value = Menu.CharacterCreation;

        // play avatar animation
        AvatarManager.TriggerPlayerAvatarClip("Tutorial_Avatar00", false);

        // The same stepNotThis pattern appears in every handler. It emits once the step differs
        // from the one this handler was started for. Passed to TakeUntil, it ends the wait, so a
        // skip or an outside step change cannot trigger a second advance.
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        uiState.MenuOpen
               .Where(m => m == Menu.None)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Opens the map and then the go-live menu on top of it. It advances once the parent menu layer
    /// is fully closed, meaning the player has left the go-live flow.
    /// </summary>
    void WaitForSelectLocation(int step)
    {
        // now run through the flow of opening up the go live menu
        uiState.OpenMenu(Menu.Map);
        uiState.OpenMenu(Menu.PrestigeGoLive);

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        uiState.ParentMenuOpen
               .Where(m => m == Menu.None)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Shows a swipe reminder after the player pauses, and advances after tapReq taps. With the
    /// default of 10, the tenth tap brings the counter from 1 to 0 and advances the step.
    /// </summary>
    void WaitForTaps(int s, int tapReq=10)
    {
        // Each tap starts a one-second timer that emits true, and Switch drops the previous timer.
        // So true arrives only after a full second with no new tap.
        var delayedPointer = tappingService.Taps.Select(_=>Observable.Return(true).Delay(TimeSpan.FromSeconds(1)))
                                                .Switch();

        var stepNotThis = player.TutorialStep
                                .Where(step => step != s)
                                .Select(_ => false);

        // Created hidden (show: false). Its visibility is then driven only by the tap stream
        // below.
        InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.remindswipe"),
            show: false, waitForTap: false
        );

        // Every tap hides the reminder at once with false. The delayed true shows it again after
        // the player stops for a second.
        Observable.Merge(delayedPointer, tappingService.Taps.Select(_=> false))
                  .TakeUntil(stepNotThis)
                  .Subscribe(b=> m_comment.Showing.Value = b)
                  .AddTo(this);

        // A local counter captured by the lambda. It starts fresh for each call, so earlier taps
        // never count toward this step.
        int taps = tapReq;
        tappingService.Taps
                  .Do(_ => taps--)
                  .Where(_ => taps <= 0)
                  .TakeUntil(stepNotThis)
                  .Take(1)
                  .Subscribe(_ => NextTutorialStep())
                  .AddTo(this);
    }

    /// <summary>
    /// Scripted first meeting with the superstar NPC, ending with a gem gift. Each WaitUntil on
    /// Showing pauses the script until the player or the bubble's own timer hides the current
    /// comment.
    /// </summary>
    IEnumerator WaitForSuperstarGems(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        // Tops the player up to the configured amount and never takes gems away. For example, a
        // setting of 50 with 20 gems gives 30, and 60 gems gives 0. The amount is computed once,
        // before the sequence plays.
        long gemsToGive = Math.Max(settings.TutorialGemRewardAmount - player.Gems.Value, 0);

        AvatarManager.TriggerPlayerAvatarClip("Tutorial_Avatar02", false);
        yield return new WaitForSeconds(0.4f);

        AudioController.Instance.QueueEvent(new AudioEvent("LevelFinished", AUDIOEVENTACTION.Play));

        var m   = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.start"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "Wohoo");

        // Waits on m_comment rather than m. They refer to the same bubble here, because
        // InstantiateTutorialComment stores its result in m_comment.
        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        yield return new WaitForSeconds(1.4f);

        // Stored in the shared npc field so DisposeSuperstar and WaitForMegaStarIntro can find it
        // later.
        npc = AvatarManager.CreateSuperstarAvatar();

        AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceStart", AUDIOEVENTACTION.Play));

        SceneContentAnimator.SetTrigger("TutorialGemsEnter");

        AvatarManager.TriggerPlayerAvatarClip("Tutorial_Avatar03", true);
        npc.TriggerAnimation("Tutorial_NPC01", true);

        yield return new WaitForSeconds(1f);

        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.hey"),
            show: true,
            waitForTap: true
        );
        m.TriggerCommentAudio(npc.avatar, "Hey");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.style"),
            options: true,
            waitForTap: true
        );
        m.TriggerCommentAudio(npc.avatar, "GibberishLong");
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);
        npc.TriggerAnimation("NPC_Talking", true);

        yield return new WaitForSeconds(2f);

        // The two answers appear two seconds after the question. Either one continues the same
        // script, and which one was chosen is not read.
        instantiateFirstOptionItem(loc.Text("Tutorial.comment.style.o1"));
        instantiateSecondOptionItem(loc.Text("Tutorial.comment.style.o2"));

        yield return new WaitUntil(()=>m_option1.Selected || m_option2.Selected);
        m.TriggerCommentAudio(player.Avatar, "GibberishLong");
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Talking", true);
        npc.TriggerAnimation("NPC_Listening", true);

        yield return new WaitForSeconds(1f);
       
        // The answer buttons are only deactivated here. They are destroyed when the next choice
        // replaces them.
        m_option1.gameObject.SetActive(false);
        m_option2.gameObject.SetActive(false);
        m_comment.Showing.Value = false;

        yield return new WaitForSeconds(0.5f);

        npc.TriggerAnimation("Tutorial_NPC04", false);
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);

        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.diamonds"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(npc.avatar, "GibberishLong");


        yield return new WaitForSeconds(1f);          
        
        // hook up gems/options
        AudioController.Instance.QueueEvent(new AudioEvent("GemsAppear", AUDIOEVENTACTION.Play));
        // Three bursts of 8 gem particles 0.4 seconds apart. The reward itself is granted between
        // the second and third burst.
        GemParticles.Emit(8);
        yield return new WaitForSeconds(0.4f);

        AudioController.Instance.QueueEvent(new AudioEvent("GemsAppear", AUDIOEVENTACTION.Play));
        GemParticles.Emit(8);

        rewards.GiveReward(new Reward { Type = RewardType.addToGems, Amount = gemsToGive }, IncomeType.Tutorial);
        yield return new WaitForSeconds(0.4f);

        AudioController.Instance.QueueEvent(new AudioEvent("GemsAppear", AUDIOEVENTACTION.Play));
        GemParticles.Emit(8);

        SceneContentAnimator.SetTrigger("TutorialGemsExit");

        AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceEnd", AUDIOEVENTACTION.Play));

        // The diamonds comment hides on its own timer because waitForTap is false, and the script
        // continues once it does.
        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        AvatarManager.TriggerPlayerAvatarClip("Tutorial_Avatar04", false);

        m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.thankyou"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimLong");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        NextTutorialStep();
    }

    /// <summary>
    /// Advances when the wardrobe becomes the open parent menu.
    /// </summary>
    void WaitForEnterWardrobe(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        uiState.ParentMenuOpen
               .Where(m => m == Menu.Wardrobe)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Opens the wardrobe itself and then waits for the first gem spend. Any gem purchase advances
    /// the step, not only clothing.
    /// </summary>
    void WaitForBuyClothes(int step)
    {
        // open wardrobe so they can enter
        uiState.ParentMenuOpen.Value = Menu.Wardrobe;

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        var comment = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.coolclothes"),
            show: true, waitForTap: false
        );
        comment.TriggerCommentAudio(player.Avatar, "GibberishLong");

        game.Spend
            .Where(spend => spend.currency == CurrencyType.Gem)
            .TakeUntil(stepNotThis)
            .Take(1)
            .Subscribe(_ => NextTutorialStep())
            .AddTo(this);
    }

    /// <summary>
    /// Advances once the parent menu closes, which here means the player has left the wardrobe.
    /// </summary>
    void WaitForExitWardrobe(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        uiState.ParentMenuOpen
               .Where(m => m == Menu.None)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Second scripted superstar scene, introducing Fametube. It recreates the NPC when none
    /// exists, for example when the step starts on a fresh scene, because the dialogue below calls
    /// methods on npc.
    /// </summary>
    IEnumerator WaitForMegaStarIntro(int step)
    {
        // at this step the superstar should already be instantiated, which is why we don't play the NPC_Idle01
        // anymore

        if(npc == null)
        {
            npc = AvatarManager.CreateSuperstarAvatar();
        }

        // Sets tapping intensity back to zero before the cutscene.
        tappingService.TappingIntensity.Value = 0f;
        AvatarManager.TriggerPlayerAvatarClip("Tutorial_Avatar03", true);
        npc.TriggerAnimation("Tutorial_NPC01", true);

        AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceStart", AUDIOEVENTACTION.Play));

        // Clears the wardrobe exit flag so it does not compete with the NPC entrance animation.
        SceneContentAnimator.SetBool("WardrobeExit", false);
        SceneContentAnimator.SetTrigger("NPCEnter");

        yield return new WaitForSeconds(1f);

        var m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.lookinggood"),
            show: true, waitForTap: true
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimShort");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.fametubefeaturing"), 
            options: true,
            waitForTap: true
        );

        m.TriggerCommentAudio(npc.avatar, "GibberishLong");
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);
        npc.TriggerAnimation("NPC_Talking", true);

        yield return new WaitForSeconds(2f);

        instantiateFirstOptionItem(loc.Text("Tutorial.comment.whatisfametube.o1"));
        instantiateSecondOptionItem(loc.Text("Tutorial.comment.whatisfametube.o2"));
        yield return new WaitUntil(()=>m_option1.Selected || m_option2.Selected);
        m.TriggerCommentAudio(player.Avatar, "GibberishShort");
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Talking", true);
        npc.TriggerAnimation("NPC_Listening", true);

        yield return new WaitForSeconds(1f);
       
        m_option1.gameObject.SetActive(false);
        m_option2.gameObject.SetActive(false);
        m_comment.Showing.Value = false;

        yield return new WaitForSeconds(0.5f);

        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.fametubeexplanation"),
            show: true, waitForTap: true
        );
        m.TriggerCommentAudio(npc.avatar, "GibberishLong");
        AvatarManager.TriggerPlayerAvatarClip("Avatar_Listening", true);
        npc.TriggerAnimation("NPC_Talking", true);

        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        // now add new comment
        m = InstantiateTutorialComment(
            CommentItemPointingRight,
            TopLeftNode,
            loc.Text("Tutorial.comment.famousstreamer"), 
            show: true, waitForTap: true
        );
        m.TriggerCommentAudio(npc.avatar, "GibberishLong");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceEnd", AUDIOEVENTACTION.Play));
        SceneContentAnimator.SetTrigger("NPCExit");

        // The closing line uses longer blocking and hiding times of 2 seconds, instead of the 0.6
        // and 3 second defaults.
        m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            TopRightNode,
            loc.Text("Tutorial.comment.okay"), 
            show: true, waitForTap: false,
            blockingTime: 2f, hideAfter: 2f
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimShort");
        

        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        // The step advances before the NPC is removed. A subscription for the next step can
        // therefore already exist while the superstar is still on screen.
        NextTutorialStep();

        DisposeSuperstar();
    }

    /// <summary>
    /// Advances when the account creation menu is opened.
    /// </summary>
    void WaitForEnterFametube(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        // WaitForEnterFametube
        uiState.MenuOpen
               .Where(m => m == Menu.FametubeCreateAccount)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Shows the account creation screen with its button disabled, tries to fill the name from
    /// Facebook, and advances once the Fametube menu opens.
    /// </summary>
    void WaitForCreateFametubeAccount(int step)
    {
        uiState.MenuOpen.Value = Menu.FametubeCreateAccount;
        // Not re-enabled here. FametubeManager.CheckNameField is called after the name is filled
        // in.
        AccountCreationButton.interactable = false;

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        // The first of two possible name sources: a MY_DATA event whose payload is cast to
        // MyFacebookData.
        var nameFromFBAtStart = facebook.FacebookEvents
                                        .Where(e => e.Item1 == FacebookEvent.MY_DATA)
                                        .Select(e => ((MyFacebookData)e.Item2).player.Name);

        // The second source: after player data is fetched, the player's own entry is found in
        // FBPlayers by FBId. The ContainsKey check keeps the dictionary lookup from failing when
        // the entry is missing.
        var nameFromPlayerDataOnceFetched = facebook.PlayerDataFetched
                                               .Where(f=> f)
                                               .Where(_ => player.FBPlayers.ContainsKey(player.FBId.Value))
                                               .Select(_ => player.FBPlayers[player.FBId.Value].Name);

        // Whichever source produces a name first is used, and only once.
        Observable.Merge(nameFromFBAtStart, nameFromPlayerDataOnceFetched)
                  .TakeUntil(stepNotThis)
                  .Take(1)
                  .Subscribe(name => {
                      // Cuts the name to the display limit. With a limit of 12, a 20-character
                      // name keeps its first 12 characters, and shorter names are unchanged.
                      NameInputField.text = name.Substring(0, Mathf.Min(name.Length, GameSettings.DISPLAY_NAME_MAX_LENGTH));
                      FametubeManager.CheckNameField();
                  })
                  .AddTo(this);

        // Advances the first time the parent menu is Fametube.
        uiState.ParentMenuOpen
               .Select(m => m == Menu.Fametube)
               .Where(b=> b)
               .Select(_=>NameInputField.text)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(n=> NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Opens Fametube and advances once the player closes it, which is taken as the stream having
    /// started.
    /// </summary>
    void WaitForStartStream(int step)
    {
        uiState.ParentMenuOpen.Value = Menu.Fametube;

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        uiState.ParentMenuOpen
               .Where(m => m == Menu.None)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Celebrates going live, then hands over to WaitForTaps with the same step number so the tap
    /// counter ends this step.
    /// </summary>
    IEnumerator WaitForLikesComment(int step)
    {
        AvatarManager.TriggerPlayerAvatarClip("Win_3", false);
        AudioController.Instance.QueueEvent(new AudioEvent("LevelFinished", AUDIOEVENTACTION.Play));
        yield return new WaitForSeconds(1f);

        var m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.goinglive"), 
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimShort");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        WaitForTaps(step);
    }

    /// <summary>
    /// Clears the like counters, shows the first likes, and then waits for the player to buffer
    /// enough likes to clear the current stage.
    /// </summary>
    IEnumerator WaitForEnoughLikes(int step)
    {
        player.BufferedLikes.Value = 0;
        player.LifetimeLikes.Value = 0;
        player.PrestigeLikes.Value = 0;

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        yield return new WaitForSeconds(1f);

        // The emission rate is set to 1 around a manual Emit of 9 particles and then set back to
        // 0, so only this one burst is shown.
        var emission = LikeStreamParticles.emission;
        emission.rateOverTime = 1;
        LikeStreamParticles.Emit(9);
        emission.rateOverTime = 0;

        // Read once, before the waits. The goal shown in the message and the threshold below are
        // the same value.
        BigDouble likeReq = levelRunner.CurrentData.Value.LikesToCompleteStage;

        var m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.firstlikes"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimShort");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        yield return new WaitForSeconds(3.5f);

        // The counters are cleared a second time, right before the goal is announced. Likes gained
        // during the earlier comments then do not count toward it.
        player.BufferedLikes.Value = 0;
        player.LifetimeLikes.Value = 0;
        player.PrestigeLikes.Value = 0;

        m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.getlikes", new object[]{BigString.ToString(likeReq, 2)}),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "GibberishShort");
        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        // Registered only after the goal comment is dismissed. Likes already buffered still count,
        // as long as they reach the goal at a later change.
        player.BufferedLikes
              .Where(l=>l>= likeReq)
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this);
    }

    /// <summary>
    /// After two comments, waits until the player holds at least 5 coins.
    /// </summary>
    IEnumerator WaitForEnoughCoins(int step)
    {
        var m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.earningmoney"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimShort");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        var m2 = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.earnmorecoins", new object[]{5}),
            show: true, waitForTap: false
        );
        m2.TriggerCommentAudio(player.Avatar, "GibberishShort");
        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        player.Coins
              .Where(coins=>coins >=5)
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this);
    }

    /// <summary>
    /// A single comment about investing in tap damage. It advances as soon as the comment hides.
    /// </summary>
    IEnumerator WaitForTapInvestComment(int step)
    {
        yield return new WaitForSeconds(1f);

        var m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.investtapdamage"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "ExclaimLong");

        yield return new WaitUntil(()=>!m_comment.Showing.Value);
        NextTutorialStep();
    }

    /// <summary>
    /// Advances when the agents menu becomes the open parent menu.
    /// </summary>
    void WaitForEnterAgentsMenu(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        // WaitForEnterAgentsMenu
        uiState.ParentMenuOpen
               .Where(m => m == Menu.Agents)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Closes any child menu, opens agents, and advances once the tap investment level rises above
    /// 1.
    /// </summary>
    void WaitForTapInvestment(int step)
    {
        uiState.MenuOpen.Value = Menu.None;
        uiState.ParentMenuOpen.Value = Menu.Agents;

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        player.TapInvestmentLevel
              .Where(l=>l >1)
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this); 
    }

    /// <summary>
    /// Advances right away. This step has nothing to show or wait for.
    /// </summary>
    void EmptyStep(int step)
    {
        NextTutorialStep();
    }

    /// <summary>
    /// Resets level and stage to 1, then waits 5 seconds before asking for more likes. It advances
    /// at 100 prestige likes.
    /// </summary>
    IEnumerator WaitForLikesAfterTapInvest(int step)
    {
        // make a moment so they can investigate the investment menu
        player.Level.LevelNumber.Value = 1;
        player.Level.StageNumber.Value = 1;


        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);

        yield return new WaitForSeconds(5f);

        var m = InstantiateTutorialComment(
            CommentItemPointingLeft,
            AvatarCenterNoZoom,
            loc.Text("Tutorial.comment.waymorelikes"),
            show: true, waitForTap: false
        );
        m.TriggerCommentAudio(player.Avatar, "GibberishLong");
        yield return new WaitUntil(()=>!m_comment.Showing.Value);

        player.PrestigeLikes
              .Where(pl=>pl>=100)
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this);
    }

    /// <summary>
    /// Closes both menu layers, resets level and stage, and after 2 seconds opens the timeline
    /// introduction. It advances as soon as MenuOpen changes to any other menu.
    /// </summary>
    IEnumerator WaitForTimeLineIntro(int step)
    {
        uiState.MenuOpen.Value = Menu.None;
        uiState.ParentMenuOpen.Value = Menu.None;
        player.Level.LevelNumber.Value = 1;
        player.Level.StageNumber.Value = 1;

        // make a moment so they can investigate the investment menu
        yield return new WaitForSeconds(2f);

        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        // The parent menu is cleared again after the wait, because it could have been reopened
        // during those 2 seconds.
        uiState.ParentMenuOpen.Value = Menu.None;
        uiState.MenuOpen.Value = Menu.TutorialTimelineIntroduction;
        
        uiState.MenuOpen
               .Where(m => m != Menu.TutorialTimelineIntroduction)
               .TakeUntil(stepNotThis)
               .Take(1)
               .Subscribe(_ => NextTutorialStep())
               .AddTo(this);
    }

    /// <summary>
    /// Advances only when that exact story id is added to StoriesSeen after this subscription
    /// starts. An id that is already in the collection does not count.
    /// </summary>
    void WaitForLunaDiscovered(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        player.StoriesSeen
              .ObserveAdd()
              .Where(added => added.Value == "Story.hireluna.1")
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this);
    }

    /// <summary>
    /// Opens the agents menu and advances once economy runner index 1 reports active. Indexing [1]
    /// requires at least two runners.
    /// </summary>
    void WaitForAgentUnlock(int step)
    {
        uiState.MenuOpen.Value = Menu.None;
        uiState.ParentMenuOpen.Value = Menu.Agents;
        
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        game.EconomyRunners[1].myState.Active // Luna
            .TakeUntil(stepNotThis)
            .Where(a=>a)
            .Take(1)
            .Subscribe(_=>NextTutorialStep())
            .AddTo(this);
    }

    /// <summary>
    /// Advances on whichever comes first: any skill activation, or prestige becoming ongoing.
    /// </summary>
    void WaitForActivateSkill(int step)
    {
        var stepNotThis = player.TutorialStep
                                .Where(s => s != step)
                                .Select(_ => false);
        
        skills.SkillActivated
              .Select(_=>true)
              .Merge(fametubeService.PrestigeOnGoing.Where(pog=>pog).Select(_=>true))
              .Take(1)
              .TakeUntil(stepNotThis)
              .Subscribe(_=>NextTutorialStep())
              .AddTo(this);
    }

    /// <summary>
    /// Runs for the end step, including after a skip. It adds nothing beyond the comment cleanup
    /// that TutorialStep already did.
    /// </summary>
    void TutorialCompleted()
    {

    }
    #endregion

    #region Helper

    /// <summary>
    /// Keeps exactly one tutorial comment alive. It destroys the previous one, instantiates the
    /// prefab under the anchor without keeping world position, and stores the new bubble in
    /// m_comment. In option mode only the text is used, and the show, tap and timing arguments are
    /// ignored.
    /// </summary>
    CommentItem InstantiateTutorialComment(
        GameObject g, Transform t, string s, 
        bool options=false, bool show=true, bool waitForTap=true, float blockingTime=0.6f, float hideAfter=3
    ){
        if(m_comment != null)
        {
            m_comment.gameObject.DestroyAndNotify();
        }

        // Instantiated through the injected instantiator, so the new object's components get their
        // injections like the rest of the scene.
        var o = instantiator.Instantiate(g);
        o.transform.SetParent(t, false);
        m_comment = o.GetComponent<CommentItem>();

        if(options)
        {
            m_comment.SetupTutorialCommentForStoryOption(s);
        }
        else
        {
            m_comment.SetupTutorialComment(s, show, waitForTap, blockingTime, hideAfter);
        }

        return m_comment;
    }
    

    /// <summary>
    /// Replaces the first answer button under StoryOptionTransform. Callers then poll its Selected
    /// flag.
    /// </summary>
    void instantiateFirstOptionItem(string s)
    {
        if(m_option1 != null)
        {
            m_option1.gameObject.DestroyAndNotify();
        }
        
        var o = instantiator.Instantiate(StoryOptionPrefab);
        o.transform.SetParent(StoryOptionTransform, false);
        m_option1 = o.GetComponent<StoryOptionItem>();
        m_option1.SetupTutorialOption(s);
    }

    /// <summary>
    /// Same as the first option, but for the second slot. Both slots share one prefab and one
    /// parent transform.
    /// </summary>
    void instantiateSecondOptionItem(string s)
    {
        if(m_option2 != null)
        {
            m_option2.gameObject.DestroyAndNotify();
        }
        
        var o = instantiator.Instantiate(StoryOptionPrefab);
        o.transform.SetParent(StoryOptionTransform, false);
        m_option2 = o.GetComponent<StoryOptionItem>();
        m_option2.SetupTutorialOption(s);
    }

    #endregion
}
