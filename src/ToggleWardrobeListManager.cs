/*
 * Shows the wardrobe item list only while any toggle in the group is on, checking at Start and on
 * each call to ToggleIsOnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleWardrobeListManager : MonoBehaviour
{
    public ToggleGroup toggleGroup;
    public GameObject wardrobeItems;
    public Animator sceneContentController;

    protected void Start()
    {
        ToggleIsOnValueChanged();
    }

    public void ToggleIsOnValueChanged()
    {
        if (toggleGroup.AnyTogglesOn())
        {
            wardrobeItems.SetActive(true);
        }
        else
        {
            wardrobeItems.SetActive(false);
        }
    }
}
