/*
 * Checks RandomGameObject's start-up: the pool is assigned while the host is inactive, so Awake
 * runs only on activation, and then exactly one of the five objects must be active.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RandomGameObjectTests
{
    [Fact]
    public void AwakeLeavesExactlyOneObjectOfThePoolActive()
    {
        var host = new GameObject("Props");
        host.SetActive(false);
        var pool = Enumerable.Range(0, 5).Select(i => new GameObject("Prop" + i)).ToArray();
        foreach (var p in pool.Skip(1)) p.SetActive(false);
        host.AddComponent<RandomGameObject>().objectPool = pool;

        host.SetActive(true);

        Assert.Single(pool, p => p.activeSelf);
    }
}
