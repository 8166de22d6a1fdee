/*
 * Keeps Unity's target frame rate in step with the power-save flag: 30 when it is on, 60
 * otherwise.
 */
using UnityEngine;
using UniRx;
using Zenject;

public class FrameRateSetup : MonoBehaviour
{
    [Inject] private PlayerData player;

    private void Start()
    {
        player.PowerSaveOn.Subscribe(SetTargetFrameRate).AddTo(this);
    }

    public void SetTargetFrameRate(bool powerSave)
    {
        Application.targetFrameRate = powerSave ? 30 : 60;
    }
}
