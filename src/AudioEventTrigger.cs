/*
 * Queues one AudioEvent on the AudioController singleton at the lifecycle callback chosen by
 * eventTrigger, carrying eventAction and, unless ignoreGameObject is set, this component's
 * GameObject. Each callback compares eventTrigger with its own stage and, on a match, calls
 * TriggerEvent, which builds and queues the event. OnApplicationQuit sets a flag that stops the
 * OnDisable and OnDestroy paths.
 */
using UnityEngine;

public class AudioEventTrigger : MonoBehaviour
{
    public bool ignoreGameObject;

    private GameObject parentGameObject;
    private bool applicationQuitting = false;

    public string audioEventName = string.Empty;
    public AUDIOEVENTTRIGGER eventTrigger = AUDIOEVENTTRIGGER.OnEnable;
    public AUDIOEVENTACTION eventAction = AUDIOEVENTACTION.Play;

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
        // Unity calls OnApplicationQuit before shutdown disables and destroys objects, so this
        // flag keeps those callbacks from queueing events during exit.
        if(applicationQuitting) return;

        // The Instance check skips queueing if the controller is already gone when this object is
        // disabled.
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
        if (ignoreGameObject == true)
        {
            AudioController.Instance.QueueEvent(new AudioEvent(audioEventName, eventAction));
        }
        else
        {
            parentGameObject = gameObject;
            AudioController.Instance.QueueEvent(new AudioEvent(audioEventName, eventAction, parentGameObject));
        }
    }

    private void OnApplicationQuit()
    {
        applicationQuitting = true;
    }
}
