/*
 * Holds references to a skill button's UI parts for its locked, recharging, available and active
 * states, and for charges, level-up text and cooldown fill. The class itself has only fields and
 * no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using UniRx;

public class SkillButton : MonoBehaviour
{
	public Button triggerButton;
	//1 thing at a time
	public GameObject locked;
	public Text unlockImfoText;
	public GameObject disabled;
	public Text rechargeTimerText;
	public GameObject available; //two things in this state
    public GameObject active;
    public Text activeText;
    public Image enabledIconSprite;
    public Image disabledIconSprite;
    public Image activeIconSprite;
    public GameObject charges;
    public Slider chargesFill;
    public Text chargeAmount;
    //levelup !
    public GameObject rollingCombatText;
    public Text multiplierText;
    //start available
    public Slider cooldownFill;
}
