/*
 * Quits the application on any frame the Escape key is held down.
 */
using UnityEngine;

public class AndroidQuitOnBack : MonoBehaviour {
	
	void Update ()
	{
	 	if (Input.GetKey(KeyCode.Escape))
	 	{
			Application.Quit();
	    }
	}
}
