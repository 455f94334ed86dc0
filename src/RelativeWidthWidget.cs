/*
 * On enable, scales the widget uniformly so its width becomes ScreenRelativeScale times the screen
 * width, keeping its aspect ratio.
 */
using UnityEngine;

public class RelativeWidthWidget : MonoBehaviour {
    public float ScreenRelativeScale = 2.0f;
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
		// For example, a 1000-pixel-wide screen at 2.0 and a widget 500 wide give a factor of 4,
		// so width becomes 2000 and height is multiplied by 4.
		float scaleFactor = (Screen.width*ScreenRelativeScale)/width;
		widget.height = (int)(height * scaleFactor);
		widget.width = (int)(width * scaleFactor);
    }
}
