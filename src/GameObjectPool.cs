using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reusable copies of a prefab, each known by its T component. Copies wait inactive under the
/// pool's parent; GetInstance hands one out active (making a new one when none waits) and
/// ReleaseInstance takes it back.
/// </summary>
public class GameObjectPool<T> where T : Component
{
    private GameObject prefab;
    private GameInstantiator instantiator;
    private Transform parent;

    private Stack<T> waiting = new Stack<T>();
    private List<T> all = new List<T>();

    public GameObjectPool(GameObject prefab, int initialSize, GameInstantiator instantiator, Transform parent)
    {
        this.prefab = prefab;
        this.instantiator = instantiator;
        this.parent = parent;

        for (int i = 0; i < initialSize; i++)
        {
            waiting.Push(Create());
        }
    }

    public T GetInstance()
    {
        T instance = waiting.Count > 0 ? waiting.Pop() : Create();
        instance.gameObject.SetActive(true);
        return instance;
    }

    public void ReleaseInstance(T instance)
    {
        instance.gameObject.SetActive(false);
        instance.transform.SetParent(parent, false);
        waiting.Push(instance);
    }

    /// <summary>
    /// Destroys every copy the pool made, handed out or waiting.
    /// </summary>
    public void Clear()
    {
        foreach (T instance in all)
        {
            if (instance != null)
            {
                Object.Destroy(instance.gameObject);
            }
        }
        all.Clear();
        waiting.Clear();
    }

    private T Create()
    {
        GameObject copy = instantiator.Instantiate(prefab);
        copy.SetActive(false);
        copy.transform.SetParent(parent, false);
        T instance = copy.GetComponent<T>();
        all.Add(instance);
        return instance;
    }
}
