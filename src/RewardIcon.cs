/*
 * Shows a reward: moves the optional icon under IconNode and activates it, then sets the name
 * label even when no icon is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardIcon : MonoBehaviour {

    [SerializeField] Transform IconNode;
    [SerializeField] Text UnlocksName;

    public void Setup(GameObject icon, string name)
    {
        if (icon != null)
        {
            icon.transform.SetParent(IconNode, false);
            icon.SetActive(true);
        }
        UnlocksName.text = name;
    }
}
