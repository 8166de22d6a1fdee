/*
 * On Awake, turns off pool element 0 and turns on one randomly chosen element. The other elements
 * keep whatever state they had.
 */
using UnityEngine;

public class RandomGameObject : MonoBehaviour {

    public GameObject[] objectPool;
    int currentIndex;

    void Awake()
    {
        int newIndex = Random.Range(0, objectPool.Length);

        objectPool[currentIndex].SetActive(false);
        currentIndex = newIndex;
        objectPool[currentIndex].SetActive(true);
    }
}
