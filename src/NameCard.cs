/*
 * Shows the selected fairy's localized name and title, tinting the name by fairy. Start shows the
 * saved fairy and subscribes to the selecter's event; clicks advance the selecter, and
 * relocalization redraws from the current selection.
 */
using UnityEngine;

public class NameCard : MonoBehaviour {
	public MenuAvatarSelecter AvatarSelecter;

	public Color[] FairyColours;

	public UILabel NameLabel;
	public UILabel TitleLabel;

	void Start()
	{
		FairyChanged(SavedGameState.LastSelectedFairy);
		if(AvatarSelecter != null){
			AvatarSelecter.SelectedAvatarEvent += new System.Action<bool, WinxFairy>(this.OnAvatarSelected);
		}
	}

	public void OnAvatarSelected(bool unlocked, WinxFairy fairy){
		FairyChanged(fairy);
	}

	public void OnLocalize()
	{
		WinxFairy fairy = AvatarSelecter.SelectedAvatar.WhoAmI;
		FairyChanged(fairy);
	}

	public void OnClick()
	{
		AvatarSelecter.SelectNext();
	}

	private void FairyChanged(WinxFairy fairy)
	{
		// Localization keys are the upper-cased enum name, plus "_TITLE" for the title line.
		NameLabel.text = Localization.Get(fairy.ToString().ToUpper());
		TitleLabel.text = Localization.Get(fairy.ToString().ToUpper() + "_TITLE");
		// The enum value indexes FairyColours; a fairy beyond the end of the array keeps the
		// label's current colour.
		int index = (int)fairy;
		if (index < FairyColours.Length)
			NameLabel.color = FairyColours[index];
	}
}
