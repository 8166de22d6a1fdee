using System;
using UnityEngine;

/// <summary>
/// Shows one randomly chosen object from the pool on Awake.
/// </summary>
public class randomGameObject : MonoBehaviour
{
    public GameObject[] objectPool;
    int currentIndex;
    void Awake()
    {
        // objectPool must have at least one element.
        int randomNumber = UnityEngine.Random.Range(0, objectPool.Length);
        objectPool[currentIndex].SetActive(false);
        currentIndex = randomNumber;
        objectPool[currentIndex].SetActive(true);
    }
}
