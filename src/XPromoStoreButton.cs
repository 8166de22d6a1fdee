/*
 * A button handler that opens the store page for the configured app code through the plugin.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPromoStoreButton : MonoBehaviour {
    [Tooltip("Either 'FA', 'BA', 'CA' or 'SA'")]
    [SerializeField] private string m_xpromoApp;

    public void OnButton() {
        XPromoPlugin.openAttributedAppStore(m_xpromoApp);
    }
}
