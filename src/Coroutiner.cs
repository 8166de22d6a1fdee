/*
 * Runs a coroutine from code that has no MonoBehaviour of its own. Each call creates a new
 * GameObject carrying a CoroutinerInstance, which survives scene loads and destroys itself once
 * the wrapped coroutine finishes.
 */
using UnityEngine;
using System.Collections;

//------------------------

public class Coroutiner
{
	public static Coroutine StartCoroutine(IEnumerator iterationResult)
	{
		var coroutinerObject = new GameObject ("Coroutiner");
		var instance = coroutinerObject.AddComponent (typeof(CoroutinerInstance)) as CoroutinerInstance;
		return instance.ProcessWork (iterationResult);
	}
}

//------------------------

public class CoroutinerInstance : MonoBehaviour
{
	void Awake () {
		DontDestroyOnLoad (this);
	}

	public Coroutine ProcessWork (IEnumerator iterationResult) {
		return StartCoroutine (DestroyWhenComplete (iterationResult));
	}

	public IEnumerator DestroyWhenComplete (IEnumerator iterationResult) {
		yield return StartCoroutine (iterationResult);
		Destroy (gameObject);
	}
}
