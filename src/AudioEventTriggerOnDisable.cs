/*
 * Queues one AudioEvent with eventAction on the AudioController singleton each time this component
 * is disabled, attaching this GameObject unless ignoreGameObject is set.
 */
using UnityEngine;

public class AudioEventTriggerOnDisable : MonoBehaviour
{
    public bool ignoreGameObject;

    private GameObject parentGameObject;
    private bool applicationQuitting = false;

    public string audioEventName = string.Empty;
    public AUDIOEVENTACTION eventAction = AUDIOEVENTACTION.Play;

    private void OnDisable()
    {
        // Unity calls OnApplicationQuit before shutdown disables objects, so this flag stops
        // queueing while the application exits.
        if (applicationQuitting) return;

        // Skips queueing if the controller is already gone.
        if (AudioController.Instance != null)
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
    }

    private void OnApplicationQuit()
    {
        applicationQuitting = true;
    }
}
