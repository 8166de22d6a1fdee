/*
 * Moves this object each frame to the world point under the newest touch while that touch begins
 * or moves, and otherwise leaves it at the last point.
 */
using UnityEngine;

public class TrailMove : MonoBehaviour {

	[SerializeField]
	private Camera Cam;

	private Vector3 m_pos;
	private int touchCount;

	void Start ()
	{
		m_pos = new Vector3 ();
	}

	void Update ()
	{
		touchCount = Input.touchCount;
		// Only the last touch in the list is followed; stationary or ended touches keep m_pos
		// unchanged.
		if(touchCount>0 && (Input.GetTouch(touchCount-1).phase == TouchPhase.Began || Input.GetTouch(touchCount-1).phase == TouchPhase.Moved)) 
		{
            Vector3 touchPos = Input.GetTouch(touchCount - 1).position;
            touchPos.z = transform.position.z - Cam.transform.position.z; // the trail's own depth in front of the camera
            m_pos = Cam.ScreenToWorldPoint(touchPos);
        }
        transform.position = m_pos;
	}
}
