using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// A pool of copies of one prefab under this object. A copy is free while it is inactive: the
/// caller activates the copy it gets and deactivates it to give it back.
/// </summary>
public class PoolManager : MonoBehaviour
{
    [SerializeField] private GameObject pooledPrefab;

    [Inject] private GameInstantiator instantiator;

    private List<GameObject> pooled = new List<GameObject>();

    public T GetPooledComponent<T>() where T : Component
    {
        GameObject free = pooled.FirstOrDefault(go => go != null && !go.activeSelf);
        if (free == null)
        {
            free = instantiator.Instantiate(pooledPrefab);
            free.SetActive(false);
            free.transform.SetParent(transform, false);
            pooled.Add(free);
        }
        return free.GetComponent<T>();
    }
}
