/*
 * Shows this object only when the base class reports an iPhone X.
 */
using UnityEngine;

public class EnabledOnIphoneX : IPhoneXSpecificBehaviour
{
    protected override void Setup(bool isPhoneX)
    {
        gameObject.SetActive(isPhoneX);
    }
}
