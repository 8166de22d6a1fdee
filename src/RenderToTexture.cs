/*
 * Renders a GameObject to a new 256x256 texture. It parents the object under ContentNode, shows
 * the node and draws one camera frame into the texture. It then unbinds the camera and hides the
 * node again.
 */
using UnityEngine;

public class RenderToTexture : MonoBehaviour {
    [SerializeField]Camera m_imageCamera;
    public Transform ContentNode;
    const int ImageSize = 256;

    public Texture RenderFromCamera(GameObject g)
    {
        g.transform.SetParent(ContentNode, false);
        ContentNode.gameObject.SetActive(true);

        RenderTexture rTex = new RenderTexture(ImageSize, ImageSize, 16);

        m_imageCamera.targetTexture = rTex;
        m_imageCamera.Render();
        m_imageCamera.targetTexture = null;
        ContentNode.gameObject.SetActive(false);
        return rTex;
    }
}
