/*
 * Drives one timeline level marker from the player's reactive level number. StageActive and
 * UnCompleted follow the level number for as long as the object exists. Completed is wired only if
 * the player had not passed this level at setup: when the player first passes it, Completed is
 * shown briefly.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Random = UnityEngine.Random;

namespace TimelineProgression
{
    public class LevelItem : MonoBehaviour
    {
        [SerializeField] Text LevelNumberText;

        [SerializeField] GameObject StageActive;
        [SerializeField] GameObject Completed;
        [SerializeField] GameObject UnCompleted;

        private LevelData ld;
        private PlayerData player;
        private UIState uiState;

        public void SetupLevelItem(LevelData ld, PlayerData pd, UIState uis, LocalizationService loc)
        {
            this.ld = ld;
            player = pd;
            uiState = uis;

            LevelNumberText.text = loc.Text("Timeline.level", ld.Level.ToString());

            // With this item at level 5, StageActive shows while the player is on level 5 and no
            // boss level is available, and it hides once a boss level becomes available.
            player.Level.LevelNumber
                .CombineLatest(player.Level.BossLevelAvailable, (lvl, ba) => lvl == ld.Level && !ba)
                .SubscribeToActive(StageActive)
                .AddTo(this);

            // A player on level 5 sees items 6 and up marked uncompleted, but not item 5, since 5
            // < 5 is false.
            player.Level.LevelNumber
                .Select(lvl => lvl < ld.Level)
                .SubscribeToActive(UnCompleted)
                .AddTo(this);

            // A player already past this level never triggers the Completed flash, so Completed
            // keeps its prefab state.
            if (player.Level.LevelNumber.Value <= ld.Level)
            {
                player.Level.LevelNumber
                    .Where(lvl => lvl > ld.Level)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        Completed.SetActive(true);
                        // Take(1) hides Completed on whichever happens first: the one-second
                        // delay, or a menu opening while the parent menu is not Agents.
                        Observable.Return(true)
                            .Delay(TimeSpan.FromSeconds(1))
                            .Merge(uiState.MenuOrParentMenuOpen
                                .Where(isOpen => isOpen && uiState.ParentMenuOpen.Value != Menu.Agents))
                            .TakeUntilDestroy(this)
                            .Take(1)
                            .Subscribe(__ =>
                            {
                                Completed.SetActive(false);
                            }).AddTo(this);
                    }).AddTo(this);
            }
        }
    }
}
