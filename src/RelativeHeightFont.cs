/*
 * Sizes the label's font so that FontLinesPerScreen lines fill the screen height, and reapplies
 * that size whenever the label is relocalized.
 */
using UnityEngine;

public class RelativeHeightFont : MonoBehaviour {
    public float FontLinesPerScreen = 24;
    private int CalculatedFontSize = 30;
    
    void Start() 
    {
        // For example, a 768-pixel-high screen at 24 lines gives 32; the cast truncates any
        // fraction.
        CalculatedFontSize = (int)(Screen.height/FontLinesPerScreen);
        OnLocalize();        
    }
    
    void OnLocalize()
    {
        UILabel textLabel = this.gameObject.GetComponent<UILabel>();
        if (textLabel != null)
        {
            textLabel.fontSize = CalculatedFontSize;
        }
    }
}
