// The game's audio toolkit: the one controller that audio events are queued on. Each frame it hands
// the queued events, in order, to the listeners registered for their names.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    /// <summary>The live controller; null before the first one wakes and after it is destroyed.</summary>
    public static AudioController Instance { get; private set; }

    readonly Queue<IEvent> queuedEvents = new Queue<IEvent>();
    readonly Dictionary<string, List<IEventListener>> listeners = new Dictionary<string, List<IEventListener>>();

    void Awake()
    {
        // One controller for the whole game: a later copy (another scene's) removes itself.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void QueueEvent(IEvent evt)
    {
        queuedEvents.Enqueue(evt);
    }

    /// <summary>A listener registered twice for a name still gets each event once.</summary>
    public void RegisterListener(IEventListener listener, string eventName)
    {
        List<IEventListener> named;
        if (!listeners.TryGetValue(eventName, out named))
        {
            named = new List<IEventListener>();
            listeners[eventName] = named;
        }

        if (!named.Contains(listener))
        {
            named.Add(listener);
        }
    }

    public void UnregisterListener(IEventListener listener, string eventName)
    {
        List<IEventListener> named;
        if (listeners.TryGetValue(eventName, out named))
        {
            named.Remove(listener);
        }
    }

    void Update()
    {
        // Events queued while these are handled go out in the same frame, after them.
        while (queuedEvents.Count > 0)
        {
            IEvent evt = queuedEvents.Dequeue();

            List<IEventListener> named;
            if (evt.GetName() == null || !listeners.TryGetValue(evt.GetName(), out named))
            {
                continue;
            }

            // A copy, so a listener may register or unregister while handling.
            foreach (IEventListener listener in named.ToArray())
            {
                listener.HandleEvent(evt);
            }
        }
    }
}
