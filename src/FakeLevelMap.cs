/*
 * Loads the scene named "Game" when this object receives an OnClick message.
 */
using UnityEngine;



public class FakeLevelMap : MonoBehaviour

{
	void OnClick ()
	{
		Application.LoadLevel("Game");
	}
}
