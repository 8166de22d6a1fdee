/*
 * Releasing the Android back key (Escape) clicks this object's Button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidBackButton : MonoBehaviour {

    void Update() {

        if (Input.GetKeyUp(KeyCode.Escape)) { 
            gameObject.GetComponent<Button>().onClick.Invoke();
          }
    }
}
