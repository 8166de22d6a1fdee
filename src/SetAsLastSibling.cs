/*
 * Moves this transform to last among its siblings every frame.
 */
using UnityEngine;

public class SetAsLastSibling : MonoBehaviour 
{
    protected void Update () {
        transform.SetAsLastSibling();
    }
}
