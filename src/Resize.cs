/*
 * On start, scales the sprite's height by the screen height relative to 768 pixels, leaving its
 * width unchanged.
 */
using UnityEngine;
public class Resize : MonoBehaviour {
	
	void Start () {
		UISprite sprite = this.gameObject.GetComponent<UISprite>();
		sprite.height = sprite.height * Screen.height/768;
	}
	
}
