/*
 * On enable, scales the widget uniformly so its height becomes ScreenRelativeScale of the screen
 * height, keeping its aspect ratio.
 */
using UnityEngine;

public class RelativeHeightWidget : MonoBehaviour {
	public float ScreenRelativeScale = 0.08f;
    void OnEnable()
    {
		UIWidget widget;
		widget = this.gameObject.GetComponent("UIWidget") as UIWidget;
		
		if (widget != null) 
			Adjust(widget);
    }
	
	void Adjust (UIWidget widget)
	{
		float height = widget.height;
		float width = widget.width;
		// For example, a 1000-pixel screen at 0.08 and a widget 40 high give a factor of 2, so the
		// widget becomes 80 high and twice as wide.
		float scaleFactor = (Screen.height*ScreenRelativeScale)/height;
		widget.height = (int)(height * scaleFactor);
		widget.width = (int)(width * scaleFactor);
    }
}
