/*
 * Holds the label that shows a tap's like amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class TapLikeParticle: MonoBehaviour {
	public Text tapLikeAmount;
}
