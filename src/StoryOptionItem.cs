/*
 * A UI button for one dialogue choice in a StorySequence. Setup waits for the sequence's Step to
 * reach OPTIONS, then shows the item and arms a single click that advances the sequence with this
 * item's option number. When Step leaves OPTIONS, the button is disabled at once and the item
 * hides one second later. SetupTutorialOption is a separate path that only sets the text and flags
 * Selected on click. Every subscription is tied to this component through AddTo.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using System;

public class StoryOptionItem : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Text optionText;

    private int optionIndex;
    private StorySequence storySequence;
    private StoryComment storyComment;

    private bool selected = false;
    public bool Selected
    {
        get { return selected; }
        private set { selected = value; }
    }

    public void Setup(StorySequence ss, StoryComment sc, int option)
    {
        // Hidden here and shown by bindStep. A ReactiveProperty replays its current value on
        // subscribe, so it shows at once if the step is already OPTIONS. The button that an
        // earlier round disabled is enabled again.
        this.gameObject.SetActive(false);
        button.interactable = true;

        this.optionIndex = option;
        storySequence = ss;
        storyComment = sc;
        optionText.text = sc.LocalizedComment;

        bindStep();
    }

    #region StoryComment
    private void bindStep()
    {
        // Take(1) shows the item once per Setup call. Each call adds its own subscription, and
        // earlier ones stay alive until the component is destroyed.
        storySequence.Step
                     .Where(step => step.State == StorySequenceState.OPTIONS)
                     .Take(1)
                     .Subscribe(_ =>
                     {
                         this.gameObject.SetActive(true);
                         bindContinue();
                     }).AddTo(this);
    }

    private void bindContinue()
    {
        IObservable<bool> nextOptionsAvailable = storySequence.Step.Where(s => s.State != StorySequenceState.OPTIONS).Select(_ => false);
        // A click is ignored unless Step is still OPTIONS. Take(1) lets only the first click
        // advance the sequence, and TakeUntil ends the wait once Step moves on, for example after
        // another option item was clicked.
        button.OnClickAsObservable().Where(_ => storySequence.Step.Value.State == StorySequenceState.OPTIONS)
                                    .Take(1)
                                    .TakeUntil(nextOptionsAvailable)
                                    .Subscribe(_ =>
                                    {
                                        storySequence.NextState(optionIndex);
                                    }).AddTo(this);

        // Do disables the button before the one-second delay, so it cannot be clicked while still
        // visible. TakeUntilDestroy drops the delayed hide if the object is destroyed first.
        nextOptionsAvailable.Take(1).Do(_ => { this.button.interactable = false; })
                                    .Delay(TimeSpan.FromSeconds(1.0f))
                                    .TakeUntilDestroy(this)
                                    .Subscribe(_ =>
                                    {
                                        this.gameObject.SetActive(false);
                                    }).AddTo(this);
    }
    #endregion

    public void SetupTutorialOption(string o)
    {
        this.optionText.text = o;
        // Not limited to one click, and nothing here resets Selected, so it stays true after the
        // first click.
        button.OnClickAsObservable().Subscribe(_ =>
        {
            Selected = true;
        }).AddTo(this);
    }
}
