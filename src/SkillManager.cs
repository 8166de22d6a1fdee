/*
 * Drives the skill HUD. It binds four SkillButton widgets to reactive skill state from the
 * injected runner and player data, and swaps their icons whenever the location changes. It also
 * shows an unlock popup holding a freshly posed avatar and flashes a multiplier label when a skill
 * is triggered. Start wires everything once, and AddTo(this) ties every subscription to this
 * component's lifetime. The icon table must be filled before any icon binding reads it, and the
 * unlock-popup binding is rebuilt after each prestige.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.EventSystems;
using System.Linq;

public class SkillManager : MonoBehaviour
{

    [Inject] private GameSettings           settings;
    [Inject] private PlayerData             player;
    [Inject] private SkillRunner            skillRunner;
    [Inject] private UIState                uiState;
    [Inject] private AvatarAssetManager     avatarAssetManager;
    [Inject] private LocalizationService    loc;

    /// <summary>
    /// The four buttons map to slots one to four, and so to indices 0 to 3 of the settings arrays
    /// (SkillDurations, SkillUnlockLevels, SkillCooldowns, SkillLPSMultipliers).
    /// </summary>
    [SerializeField] private SkillButton    skillBoost1;
    [SerializeField] private SkillButton    skillBoost2;
    [SerializeField] private SkillButton    skillBoost3;
    [SerializeField] private SkillButton    skillBoost4;
    [SerializeField] private Sprite[]       iconSprites;
    [SerializeField] private Animator       SkillIntroAnimator;
    [SerializeField] private GameObject     SkillActiveBg;
    [SerializeField] private Transform      SkillUnlockPopUpAvatarNode;
    [SerializeField] private Text           SkillUnlockLikeBonus;
    [SerializeField] private Image          SkillUnlockedIcon; 
    [SerializeField] private Text           SkillUnlockedNameText;
    [SerializeField] private GameObject     SkillParent;

    /// <summary>
    /// Keyed by each sprite asset's name, so a later sprite with the same name overwrites an
    /// earlier one.
    /// </summary>
    private Dictionary<string, Sprite> spritesByName   = new Dictionary<string, Sprite>();
    private Renderer skillActiveBgRenderer;


    /// <summary>
    /// The avatar currently shown in the unlock popup; it is released before a replacement is
    /// requested.
    /// </summary>
    private OtherAvatarController m_avatar;

    // Use this for initialization
    void Start()
    {
        // setupSkillIcons must run before bindSkillIcons, because SetIconsFromLocation looks
        // sprites up in spritesByName.
        setupSkillIcons();
        setupSkillButtons();
        bindVisibility();
        bindSkillIcons();
        bindSkillIntroAnimation();
        bindSkillActive();
        bindTutorialSkillUnlock();
        // With no prestige done, the popup binding runs in tutorial mode, where slot one's popup
        // is suppressed and left to bindTutorialSkillUnlock.
        player.PrestigesDone
            .DelayFrame(1)
            .Where( pd => pd == 0 )
            .Subscribe( _ => bindSkillUnlockedPopup(inTutorial: true) )
            .AddTo(this);

        // Each binding ends itself at the next positive prestige value through TakeUntil, so a
        // fresh binding replaces it instead of stacking.
        player.PrestigesDone
            .DelayFrame(1)
            .Where(pd => pd > 0 )
            .Subscribe( _ => bindSkillUnlockedPopup() )
            .AddTo(this);        
    }

    private void bindVisibility()
    {
        // ObserveCountChanged(true) also emits the current count at once, so the initial
        // visibility is applied immediately; DistinctUntilChanged skips redundant SetActive calls.
        player.StoriesSeen.ObserveCountChanged(true).Select(_ => player.StoriesSeen.Contains("Story.skillintro")).DistinctUntilChanged().SubscribeToActive(SkillParent).AddTo(this);
    }

    private void bindTutorialSkillUnlock()
    {

        // Take(1) means only the first tutorial unlock opens this popup.
        skillRunner.TutorialSkillUnlock
        .Take(1)
        .Subscribe(_ =>
        {
            // A fixed key, independent of the player's current location.
            string skillString = "Nightclub_1_Skill1";
            setupSkillUnlocked(skillString);

            uiState.MenuOpen.Value = Menu.SkillUnlockedPopup;
            SkillUnlockLikeBonus.text = loc.Text("Skillunlock.boost", new object[] { settings.SkillLPSMultipliers[0], settings.SkillDurations[0] });

            // Waits for the popup to close, then fires the intro animation trigger one frame
            // later, and only once.
            uiState.MenuOpen
               .Where(m => m != Menu.SkillUnlockedPopup)
               .DelayFrame(1)
               .Take(1)
               .Subscribe(__ => {
                   SkillIntroAnimator.SetTrigger("TutorialSkills");
               })
               .AddTo(this);

        })
        .AddTo(this);

    }

    private void bindSkillUnlockedPopup(bool inTutorial=false)
    {
        // Skip(1) drops the first value each stream delivers, so a state present at subscription
        // does not count as a new unlock. Each stream maps to its slot index; for example, slot
        // three becoming unlocked emits 2.
        IObservable<int> s1Unlock = skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_ONE).Skip(1).Where(u => u && !inTutorial).Select(_ => 0);
        IObservable<int> s2Unlock = skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_TWO).Skip(1).Where(u => u).Select(_ => 1);
        IObservable<int> s3Unlock = skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_THREE).Skip(1).Where(u => u).Select(_ => 2);
        IObservable<int> s4Unlock = skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_FOUR).Skip(1).Where(u => u).Select(_ => 3);
        IObservable<int> prestige = player.PrestigesDone.Skip(1).Where(pd => pd > 0);

        // After showing a popup, a 5 second timer closes menus with "AutoClose" only if the popup
        // is still the open menu; SelectMany lets each popup's timer run on its own.
        Observable.Merge(s1Unlock, s2Unlock, s3Unlock, s4Unlock)
            .TakeUntil(prestige)
            .Where(s => !player.SkillStates[(SkillSlot)s].Discovered /* Popups only for undiscovered skills */)
            .Do( ss =>
            {
                // For example, location "Nightclub_1" and index 2 give "Nightclub_1_Skill3".
                string skillString = player.Location.Value + "_Skill" + (ss + 1);       // Use location key and append skill number

                setupSkillUnlocked(skillString);

                // The parent menu is cleared before the popup is opened.
                uiState.ParentMenuOpen.Value = Menu.None;  // Forcibly close all menus
                uiState.MenuOpen.Value = Menu.SkillUnlockedPopup;
                SkillUnlockLikeBonus.text = loc.Text("Skillunlock.boost", new object[] { settings.SkillLPSMultipliers[ss], settings.SkillDurations[ss] });
            })
            .SelectMany(ss => Observable.Timer(TimeSpan.FromSeconds(5))
                            .Where(_ => uiState.MenuOpen.Value == Menu.SkillUnlockedPopup)
                            .Do(__ => uiState.CloseMenus("AutoClose")))
            .Subscribe()
            .AddTo(this);
    }

    /// <summary>
    /// Builds the popup contents for one skill key: the avatar playing that key's animation, the
    /// icon, and the localized name.
    /// </summary>
    private void setupSkillUnlocked(string skillString)
    {
        if(m_avatar != null)
        { 
            // Release existing avatar
            avatarAssetManager.ReleaseAvatar(m_avatar);
            m_avatar = null;
        }

        // The same key is used for both the intro and loop animations.
        m_avatar = avatarAssetManager.GetNpcAvatar(player.Avatar, ui:true, sortingLayerName:"ui", sortingOrder:0, parent:SkillUnlockPopUpAvatarNode, 
                                                   introAnimation:skillString, loopAnimation:skillString, tint:Color.clear);
      
        // This assumes the returned avatar carries a Spine SkeletonAnimation component.
        var skeletonAnimation = m_avatar.gameObject.GetComponent<Spine.Unity.SkeletonAnimation>();

        // Apply the pose immediately
        skeletonAnimation.Update(0);
        skeletonAnimation.LateUpdate();
        // If no sprite matches the key, the icon keeps whatever sprite it last had.
        if( spritesByName.ContainsKey(skillString))
        {
            SkillUnlockedIcon.sprite = spritesByName[skillString];
        }
        SkillUnlockedNameText.text = loc.Text(skillString);

    }

    private void setupSkillIcons()
    {
        for(int i=0;i<iconSprites.Length;i++)
        {
            spritesByName[iconSprites[i].name] = iconSprites[i];
        }

        skillActiveBgRenderer = SkillActiveBg.GetComponent<Renderer>();

    }

    private void bindSkillIcons()
    {
        player.Location
            .Subscribe(SetIconsFromLocation)
            .AddTo(this);
    }

    private void bindSkillActive()
    {

        skillRunner.AnySkillActive.CombineLatest(uiState.ParentMenuOpen, (a, pm) => a && pm!= Menu.StorySequence) // Never show active skillbg when in story            
                .SubscribeToActive(SkillActiveBg)
                .AddTo(this);
    }


    /// <summary>
    /// Each call pairs a slot's player state and runner streams with the settings values at the
    /// matching index.
    /// </summary>
    private void setupSkillButtons()
    {
         SetupSkillButton(player.SkillStates[SkillSlot.SKILL_SLOT_ONE], skillBoost1, 
                                                skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_ONE), 
                                                skillRunner.SkillAvailable(SkillSlot.SKILL_SLOT_ONE), 
                                                skillRunner.SkillActive(SkillSlot.SKILL_SLOT_ONE), 
                                                skillRunner.SkillDisabled(SkillSlot.SKILL_SLOT_ONE),
                                                activeSeconds: settings.SkillDurations[0], unlockLevel: settings.SkillUnlockLevels[0], rechargeTime: settings.SkillCooldowns[0]);

         SetupSkillButton(player.SkillStates[SkillSlot.SKILL_SLOT_TWO], skillBoost2, 
                                                 skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_TWO), 
                                                 skillRunner.SkillAvailable(SkillSlot.SKILL_SLOT_TWO), 
                                                 skillRunner.SkillActive(SkillSlot.SKILL_SLOT_TWO), 
                                                 skillRunner.SkillDisabled(SkillSlot.SKILL_SLOT_TWO),
                                                 activeSeconds: settings.SkillDurations[1], unlockLevel: settings.SkillUnlockLevels[1], rechargeTime: settings.SkillCooldowns[1]);
        
         SetupSkillButton(player.SkillStates[SkillSlot.SKILL_SLOT_THREE], skillBoost3, 
                                                 skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_THREE), 
                                                 skillRunner.SkillAvailable(SkillSlot.SKILL_SLOT_THREE), 
                                                 skillRunner.SkillActive(SkillSlot.SKILL_SLOT_THREE),
                                                 skillRunner.SkillDisabled(SkillSlot.SKILL_SLOT_THREE),
                                                 activeSeconds: settings.SkillDurations[2], unlockLevel: settings.SkillUnlockLevels[2], rechargeTime: settings.SkillCooldowns[2]);
        
         SetupSkillButton(player.SkillStates[SkillSlot.SKILL_SLOT_FOUR], skillBoost4, 
                                                 skillRunner.SkillUnlocked(SkillSlot.SKILL_SLOT_FOUR), 
                                                 skillRunner.SkillAvailable(SkillSlot.SKILL_SLOT_FOUR), 
                                                 skillRunner.SkillActive(SkillSlot.SKILL_SLOT_FOUR), 
                                                 skillRunner.SkillDisabled(SkillSlot.SKILL_SLOT_FOUR),
                                                 activeSeconds: settings.SkillDurations[3], unlockLevel: settings.SkillUnlockLevels[3], rechargeTime: settings.SkillCooldowns[3]);
    }

    /// <summary>
    /// Triggers the slot through the runner, then shows that slot's multiplier label for 2.5
    /// seconds.
    /// </summary>
    public void ActivateSkillBoost1()
    {
        skillRunner.TriggerSkill1();
        TriggerRollingCombatText(skillBoost1.rollingCombatText, skillBoost1.multiplierText, settings.SkillLPSMultipliers[0]);
    }

    public void ActivateSkillBoost2()
    {
        skillRunner.TriggerSkill2();
        TriggerRollingCombatText(skillBoost2.rollingCombatText, skillBoost2.multiplierText, settings.SkillLPSMultipliers[1]);
    }

    public void ActivateSkillBoost3()
    {
        skillRunner.TriggerSkill3();
        TriggerRollingCombatText(skillBoost3.rollingCombatText, skillBoost3.multiplierText, settings.SkillLPSMultipliers[2]);
    }

    public void ActivateSkillBoost4()
    {
        skillRunner.TriggerSkill4();
        TriggerRollingCombatText(skillBoost4.rollingCombatText, skillBoost4.multiplierText, settings.SkillLPSMultipliers[3]);
    }

    private void bindSkillIntroAnimation()
    {
        // Take(1) plays the intro animation for the first notification only.
        skillRunner.PlaySkillsIntro
            .Take(1).Subscribe(_ => {
                SkillIntroAnimator.SetTrigger("TutorialSkills");
        }).AddTo(this);
    }


// expose and bind skill active states (button colour trigger)
    private void SetupSkillButton(SkillState skill, SkillButton skillButton, IObservable<bool> unlocked, 
        IObservable<bool> available, ReactiveProperty<bool> active, IObservable<bool> disabled, float activeSeconds, int unlockLevel, int rechargeTime)
    {

        // For example, unlockLevel 5 shows "L5".
        skillButton.unlockImfoText.text = "L" + unlockLevel;
        // Rounds the remaining active time up, so 3.2 displays as 4.
        skill.ActiveTimer.Select(Mathf.Ceil).SubscribeToText(skillButton.activeText).AddTo(this);
        // Shows the time still left to recharge. For example, with rechargeTime 60 and a timer
        // value of 12.7, (int) truncates to 12 and 48 is formatted.
        skill.RechargeTimer
          .Select(t => rechargeTime - (int)t)
          .Subscribe(cdt =>
          {
              skillButton.rechargeTimerText.text = HudManager.formatSeconds(Mathf.Ceil(cdt));
          }).AddTo(this);
        // The locked overlay is shown exactly while the skill is not unlocked.
        unlocked.Select(u => !u).SubscribeToActive(skillButton.locked).AddTo(this);
        disabled.SubscribeToActive(skillButton.disabled).AddTo(this);

        // The available highlight appears only when the skill is available and not already
        // running.
        active.CombineLatest(available, (ac, av) => av && !ac).SubscribeToActive(skillButton.available).AddTo(this);
        active.Subscribe(a => SetButtonChildStates(skillButton, a)).AddTo(this);
      
        // The button is clickable only while no skill at all is active, so at most one skill can
        // be started at a time.
        available.CombineLatest(skillRunner.AnySkillActive, (av, ac) => av && !ac)
          .SubscribeToInteractable(skillButton.triggerButton).AddTo(this);
        skill.ChargedRounds.SubscribeToText(skillButton.chargeAmount).AddTo(this);

        skill.RechargeTimer
        .Subscribe(t =>
        { 
            // Both bars share one fraction; for example, a timer value of 30 against rechargeTime
            // 60 fills them to 0.5.
            skillButton.cooldownFill.value = 
            skillButton.chargesFill.value = t / rechargeTime;
          }).AddTo(this);
    }

    private void SetButtonChildStates(SkillButton skillButton, bool skillActive)
    {
            // The active and charges children are kept mutually exclusive.
            skillButton.active.SetActive(skillActive);
            skillButton.charges.SetActive(!skillActive);
    }

    private void SetIconsFromLocation(string location)
    {
        // Icon names follow the pattern location plus "_Skill" plus the slot number, matching the
        // keys used by the unlock popup.
        SetIconForSkillButton(skillBoost1, location + "_Skill1");
        SetIconForSkillButton(skillBoost2, location + "_Skill2");
        SetIconForSkillButton(skillBoost3, location + "_Skill3");
        SetIconForSkillButton(skillBoost4, location + "_Skill4");
    }

    private void SetIconForSkillButton(SkillButton button, string iconName)
    {
        // A missing name only logs a warning and leaves the button's current sprites unchanged.
        if (spritesByName.ContainsKey(iconName))
        {
            var sprite = spritesByName[iconName];
            button.enabledIconSprite.sprite = sprite;
            button.disabledIconSprite.sprite = sprite;
            button.activeIconSprite.sprite = sprite;
        }
        else
        {
            Debug.LogWarning("Skill icon: '" + iconName + "' not present in HUD/SkillBoostManager/IconSprites");
        }
    }

    private void TriggerRollingCombatText(GameObject rollingTextObject, Text multiplierText, float multiplier)
    {
        // Rounds to two decimal places before appending "x", so a multiplier of 3 shows "3x".
        multiplierText.text = Math.Round(multiplier, 2).ToString() + "x";
        rollingTextObject.SetActive(true);

        Observable.Timer(TimeSpan.FromSeconds(2.5))
                .Subscribe(_ =>
                {
                    rollingTextObject.SetActive(false);
                }).AddTo(this);
    }
}
