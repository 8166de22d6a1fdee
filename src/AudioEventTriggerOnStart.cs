/*
 * Queues one AudioEvent with eventAction on the AudioController singleton once, in Start,
 * attaching this GameObject unless ignoreGameObject is set.
 */
using UnityEngine;

public class AudioEventTriggerOnStart : MonoBehaviour
{
    public bool ignoreGameObject;

    private GameObject parentGameObject;
    
    public string audioEventName = string.Empty;
    public AUDIOEVENTACTION eventAction = AUDIOEVENTACTION.Play;
    
    private void Start()
    {
        // Start runs before the first frame update, after every Awake in the scene.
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
