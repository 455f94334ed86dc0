/*
 * Shows progress as "amount / target", colouring the amount and choosing a good or bad sprite by
 * whether the target is met. The object stays hidden until Set is called.
 */
using UnityEngine;

public class UnlockRequirement : MonoBehaviour {
	public string GoodSpriteName;
	public string BadSpriteName;
	public UISprite DisplaySprite;
	
	public UILabel DisplayLabel;
	public Color GoodColor = Color.white;
	public Color BadColor = Color.red;
	
	void Awake()
	{
		this.gameObject.SetActive(false);	
	}
	
	public void Set(int amount, int target)
	{
		this.gameObject.SetActive(true);	
		// Values above the target show as the target, so 150 of 100 reads "100 / 100" in the good
		// colour.
		amount = Mathf.Clamp(amount, 0, target);
		
		string label = BBcolor( amount >= target ? GoodColor : BadColor);
		
		// The colour tag wraps only the amount; "[-]" closes it before the slash.
		DisplayLabel.text =  label + amount.ToString("n0") + "[-] / " + target.ToString("n0");
		DisplaySprite.spriteName = (amount >= target)? GoodSpriteName : BadSpriteName;
	}
	
	private string BBcolor(Color32 c)
	{
		// Each channel becomes two hex digits, so pure red gives "[ff0000]".
		return "[" + c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2") + "]";
	}
}
