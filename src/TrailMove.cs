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
		// Only the most recent touch is followed, and only while it begins or moves. Otherwise the
		// trail stays at the last position, which starts at the world origin.
		if(touchCount>0 && (Input.GetTouch(touchCount-1).phase == TouchPhase.Began || Input.GetTouch(touchCount-1).phase == TouchPhase.Moved)) 
		{
            m_pos = Cam.ScreenToWorldPoint(Input.GetTouch(touchCount - 1).position);
        }
        transform.position = m_pos;
	}
}
