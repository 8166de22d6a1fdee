/*
 * On each enable, runs the animator at a random speed from 0 to 1999 for 0.1 seconds, so each
 * instance starts at a different point of its animation.
 */
using System.Collections;
using UnityEngine;

public class RandomAnimationFrameOnEnable : MonoBehaviour {

    public Animator animator;

    void OnEnable()
    {
        StartCoroutine(SetRandomAnimationFrame());
    }

    IEnumerator SetRandomAnimationFrame()
    {
        animator.speed = (float)Random.Range(0, 2000);
        yield return new WaitForSeconds(0.1f);

        // Put the animator back at normal speed.
        animator.speed = 1f;
    }
}
