/*
 * Sets a notification row's text and, if an icon is given, moves it under IconNode, keeping its
 * local position, rotation and scale.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItem : MonoBehaviour
{
	
	public Text NotificationText;
	
	public Transform IconNode;
	
	public void SetupNotification(string st, GameObject icon = null){
		NotificationText.text = st;
		
		if(icon != null)
			icon.transform.SetParent (IconNode, false);
	}	
}
