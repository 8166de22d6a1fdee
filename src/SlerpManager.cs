using UniRx;
using UnityEngine;

/// <summary>
/// Flies copies of a small visual (a coin, a gem, a like) along an arc: from a point to the HUD
/// counter they are collected into, or between two points of the world.
/// </summary>
public class SlerpManager : MonoBehaviour
{
    [SerializeField] private GameObject slerpPrefab;
    [SerializeField] private Transform hudTarget;
    [SerializeField] private float duration = 0.8f;
    [SerializeField] private float arcHeight = 1f;

    /// <summary>
    /// From a point (a HUD element or a collected particle) to the HUD target.
    /// </summary>
    public void SlerpFromHud(Vector3 from)
    {
        SlerpFromWorld(from, hudTarget.position);
    }

    public void SlerpFromWorld(Vector3 from, Vector3 to)
    {
        GameObject flying = Instantiate(slerpPrefab, transform);
        flying.transform.position = from;
        flying.SetActive(true);

        float elapsed = 0f;
        Observable.EveryUpdate()
            .Select(_ => (elapsed += Time.deltaTime) / duration)
            .Subscribe(t =>
            {
                if (t < 1f)
                {
                    flying.transform.position = Arc(from, to, t);
                }
                else
                {
                    Destroy(flying);
                }
            })
            .AddTo(flying);
    }

    /// <summary>
    /// The point at t (0..1) of an arc from a to b that bulges arcHeight upwards at its middle.
    /// </summary>
    private Vector3 Arc(Vector3 a, Vector3 b, float t)
    {
        Vector3 point = Vector3.Lerp(a, b, t);
        point.y += arcHeight * Mathf.Sin(Mathf.PI * t);
        return point;
    }
}
