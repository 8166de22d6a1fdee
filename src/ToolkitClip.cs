/*
 * Plays a named audio event on a target object; the event is built once in Awake and queued on
 * each Play.
 */
using UnityEngine;

public class ToolkitClip : MonoBehaviour, Playable {
	public string name;
	public GameObject TargetObject;
	private AudioEvent m_Event;

	void Awake () {
		m_Event = new AudioEvent(name,AUDIOEVENTACTION.Play,TargetObject);
    }

    public void Play()
    {
        if(m_Event != null)
        {
            AudioController.Instance.QueueEvent(m_Event);
        }
    }
}
