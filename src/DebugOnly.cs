/*
 * Hides this object on start outside debug builds.
 */
using UnityEngine;

public class DebugOnly : MonoBehaviour 
{
	void Start () 
	{
		if (!Debug.isDebugBuild)
			gameObject.SetActive(false);
	}
}
