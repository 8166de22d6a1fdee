/*
 * Queues one AudioEvent with eventAction on the AudioController singleton every time this
 * component is enabled, attaching this GameObject unless ignoreGameObject is set.
 */
using UnityEngine;

public class AudioEventTriggerOnEnable : MonoBehaviour
{
    public bool ignoreGameObject;

    private GameObject parentGameObject;
    
    public string audioEventName = string.Empty;
    public AUDIOEVENTACTION eventAction = AUDIOEVENTACTION.Play;
    
    private void OnEnable()
    {
        // Because OnEnable runs on each re-enable, toggling the object queues the event again.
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
