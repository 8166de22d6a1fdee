/*
 * Queues a named AudioEvent on the AudioController singleton at the lifecycle callback chosen by
 * eventTrigger. The event carries only musicEventName, with no action or GameObject, and a
 * MusicController holding a transition or stinger of that name is registered for it.
 */
using UnityEngine;

public class MusicEventTrigger : MonoBehaviour
{
    private bool applicationQuitting = false;
    
    public string musicEventName = string.Empty;
    public AUDIOEVENTTRIGGER eventTrigger = AUDIOEVENTTRIGGER.OnEnable;

    private void Awake()
    {
        if (eventTrigger == AUDIOEVENTTRIGGER.OnAwake)
        {
            TriggerEvent();
        }
    }

    private void Start()
    {
        if (eventTrigger == AUDIOEVENTTRIGGER.OnStart)
        {
            TriggerEvent();
        }
    }

    private void OnEnable()
    {
        if (eventTrigger == AUDIOEVENTTRIGGER.OnEnable)
        {
            TriggerEvent();
        }
    }

    private void OnDisable()
    {
        // Set by OnApplicationQuit, which Unity calls before shutdown disables and destroys
        // objects, so nothing is queued during exit.
        if(applicationQuitting) return;

        // The Instance check skips queueing if the controller is already gone.
        if (eventTrigger == AUDIOEVENTTRIGGER.OnDisable && AudioController.Instance != null)
        {
            TriggerEvent();
        }
    }

    private void OnDestroy()
    {
        if(applicationQuitting) return;

        if (eventTrigger == AUDIOEVENTTRIGGER.OnDestroy && AudioController.Instance != null)
        {
            TriggerEvent();
        }
    }
    
    private void TriggerEvent()
    {
        AudioController.Instance.QueueEvent(new AudioEvent(musicEventName));
    }

    private void OnApplicationQuit()
    {
        applicationQuitting = true;
    }
}
