/*
 * Queues one AudioEvent with eventAction on the AudioController singleton when this component
 * awakes, passing this GameObject unless ignoreGameObject is set.
 */
using UnityEngine;

public class AudioEventTriggerOnAwake : MonoBehaviour
{
    public bool ignoreGameObject;
    
    private GameObject parentGameObject;

    public string audioEventName = string.Empty;
    public AUDIOEVENTACTION eventAction = AUDIOEVENTACTION.Play;
    
    private void Awake()
    {
        // With ignoreGameObject set, the event is built without an owning object.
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
}
