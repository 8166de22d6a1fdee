/*
 * Zooms the main camera out at start: orthographicSize begins zoomOutOrthoDistance below a target
 * size and eases up to it over zoomOutTime seconds, shaped by zoomOutCurve.
 */
using UnityEngine;
using UniRx;

public class Camera_SetOrthoSize : MonoBehaviour
{
    [SerializeField]
    public AnimationCurve zoomOutCurve;

    public float zoomOutTime = 5f;
    public float zoomOutOrthoDistance = 1.3f;

    private void Start()
    {
        Vector3 node1 = new Vector3(-7.6f, 0f, 7.6f);
        float extraY = 0.4522f;

        float startTime = Time.time;

        // The target size scales inversely with the screen's width-to-height ratio, so wider
        // screens end at a smaller size.
        float endOrthoSize = (0.5f + extraY) * node1.magnitude / ((float)Screen.width / (float)Screen.height);
        float startOrthoSize = endOrthoSize - zoomOutOrthoDistance;
        Camera.main.orthographicSize = startOrthoSize;

        Observable.EveryUpdate()
            .Select(_ => (Time.time - startTime) / zoomOutTime)
            .Select(t => Mathf.Lerp(startOrthoSize, endOrthoSize, zoomOutCurve.Evaluate(t)))
            .TakeWhile(camSize => Camera.main.orthographicSize < endOrthoSize) // the frame that reaches the end size is still set
            .Subscribe(camSize =>
            {
                Camera.main.orthographicSize = camSize;
            }).AddTo(this);
    }
}
