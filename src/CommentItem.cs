/*
 * Shows a text comment panel in two modes. Story comments appear and hide as a story sequence's
 * step changes, then advance the sequence on a tap or by themselves. Tutorial comments have their
 * visibility driven by the reactive Showing flag, which a tap or a timer sets to false. Taps are
 * pointer-enter events from a trigger added to the skip layer, so createTapComponents must run
 * before anything subscribes to Taps. Every subscription is disposed with this component through
 * AddTo.
 */
using System;
using UnityEngine;
using UniRx.Triggers;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;

public class CommentItem : MonoBehaviour {
  [SerializeField] 
  private Text Comment;
  public ReactiveProperty<bool> Showing = new ReactiveProperty<bool>();

  [SerializeField] private GameObject SkipTouchLayer;
  [SerializeField] private GameObject ContinueIndicator;

  private IObservable<PointerEventData> Taps;
  
  private StorySequence storySequence;
  private StoryComment storyComment;
  
  public void SetupStoryComment(StorySequence ss, StoryComment step, float delayShowing = 0f, float blockingTime = 1.5f)
  {
    // Starting inactive means the enable watcher, bound one frame later, fires on the
    // SetActive(true) that happens when the step matches.
    gameObject.SetActive(false);
    createTapComponents();
    SkipTouchLayer.SetActive(true);
    storyComment = step;
    storySequence = ss;
    Comment.text = step.LocalizedComment;
    Observable.NextFrame().Subscribe((_) => {
      bindVisible(delayShowing, blockingTime);
    }).AddTo(this);
  }

  private void bindVisible(float delayShowing, float blockingTime) {
    // enabled once
    gameObject.OnEnableAsObservable().Take(1).Subscribe((_) => {
      // Take(1) arms the continue logic only on the first enable, so showing the panel again does
      // not stack more timers or tap handlers.
      bindStoryCommentContinue(blockingTime);
    }).AddTo(this);
    // show me!
    storySequence.Step.Select(step => step.State == storyComment.State).Where(a => a).Delay(TimeSpan.FromSeconds(delayShowing)).Take(1)
      .Subscribe((_) => {
        // Shows the panel delayShowing seconds after the sequence first reaches this comment's
        // state; Take(1) ignores later matches.
        gameObject.SetActive(true);
      }).AddTo(this);
    // hide me
    storySequence.Step.Select(step => step.State == storyComment.State || (storyComment.State == StorySequenceState.START && step.State == StorySequenceState.OPTIONS)).Where(a => !a).Subscribe((_) => {
      // Hides on any other state, except that a START comment stays up while the step is OPTIONS
      // (that case yields true and is filtered out).
      gameObject.SetActive(false);
    }).AddTo(this);
  }

  private void bindStoryCommentContinue(float blockingTime) {
    // Step comparison is by object, so any other step object cancels the pending timer and tap
    // below.
    var storyStepNotThis = storySequence.Step.Where(s => s != storyComment).Select(_ => false);
    Observable.Timer(TimeSpan.FromSeconds(blockingTime)).TakeUntil(storyStepNotThis).TakeUntilDestroy(this).Subscribe((_) => {
      // wait for a tap unless this is the start step and dialogue options follow
      if (storyComment.State != StorySequenceState.START || storySequence.DialogueOptions.Count == 0) {
        // Comments other than a START comment with dialogue options ahead wait for a single tap,
        // taken only after blockingTime.
        ContinueIndicator.SetActive(true);
        Taps.Take(1).TakeUntil(storyStepNotThis).TakeUntilDestroy(this).Subscribe((PointerEventData __) => {
          storySequence.NextState(0);
        }).AddTo(this);
      } else {
        // A START comment with dialogue options advances by itself once blockingTime passes.
        storySequence.NextState(0);
      }
    }).AddTo(this);
  }
  
  public void SetupComment(string s) {
    Comment.text = s;
  }
  
  public void SetupTutorialComment(string s, bool showing=true, bool waitForTap=true, float blockingTime=1f, float hideAfter=3f) {
    createTapComponents();
    Comment.text = s;
    SkipTouchLayer.SetActive(waitForTap);
    
    Showing.Value = showing;
    // Ties the object's active state to Showing, so setting it to false hides the panel.
    Showing.SubscribeToActive(this.gameObject).AddTo(this);
    
    if (waitForTap) {
      Observable.Timer(TimeSpan.FromSeconds(blockingTime)).Subscribe((_) => {
        bindTap();
      }).AddTo(this);
    } else {
      // A non-positive hideAfter falls back to 3 seconds, e.g. hideAfter 0 hides after 3 s.
      var hide = hideAfter > 0 ? hideAfter : 3;
      Observable.Timer(TimeSpan.FromSeconds(hide)).TakeUntilDestroy(this).Subscribe((_) => {
        Showing.Value = false;
      }).AddTo(this);
    }
  }

  public void SetupTutorialCommentForStoryOption(string s) {
    Comment.text = s;
    Showing.Value = true;
    Showing.SubscribeToActive(this.gameObject).AddTo(this);
  }

  public void TriggerCommentAudio(Avatar avatar, string commentSound) {
    var gender = avatar.gender == Avatar.Gender.MALE ? "Male" : "Female";
    // Event name is built by concatenation, e.g. "Hi" plus a male avatar with voice style 2 gives
    // "HiMaleStyle2".
    AudioController.Instance.QueueEvent(new AudioEvent(commentSound + gender + "Style" + (int)avatar.voiceStyle, AUDIOEVENTACTION.Play));
  }
  
  private void createTapComponents() {
    // Each call adds a new trigger component and points Taps at its stream.
    Taps = SkipTouchLayer.AddComponent<ObservablePointerEnterTrigger>().OnPointerEnterAsObservable();
  }

  private void bindTap() {
    ContinueIndicator.SetActive(true);
    // Not limited to one tap; every pointer entry sets Showing false.
    Taps.Subscribe((_) => {
      Showing.Value = false;
    }).AddTo(this);
  }
}
