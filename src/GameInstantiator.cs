using UnityEngine;
using Zenject;

/// <summary>
/// Creates copies of prefabs through the scene's container, so every component of a copy gets its
/// [Inject] members before it wakes.
/// </summary>
public class GameInstantiator
{
    [Inject] private DiContainer container;

    public GameObject Instantiate(GameObject prefab)
    {
        return container.InstantiatePrefab(prefab);
    }

    /// <summary>
    /// A copy of the prefab at resourcePath under Resources, e.g. "Agents/" + agent id.
    /// </summary>
    public GameObject Instantiate(string resourcePath)
    {
        return Instantiate(Resources.Load<GameObject>(resourcePath));
    }
}
