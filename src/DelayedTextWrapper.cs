/*
 * Wraps text assigned through TextToWrap to the sibling UILabel's width, then pads it with blank
 * lines to centre it vertically within NumLines. Wrapping is deferred to Update.
 */
using UnityEngine;

public class DelayedTextWrapper : MonoBehaviour 
{
	private UILabel m_label;
	
	public int NumLines = 4;
	
	private string m_wrappedText = string.Empty;
	
	private string m_textToWrap = string.Empty;
	
	internal string TextToWrap
	{
		set 
		{
			m_textToWrap = value;
			// An empty wrapped string marks the text as needing a rewrap.
			m_wrappedText = string.Empty; // flagging to wrap
		}
	}
	
	void Start () 
	{
		m_label = gameObject.GetComponent<UILabel>();
	}
	
	void Update () 
	{
		if (m_label != null) // because we need the label component on the same object
		{
			// Wraps once per assignment; empty input is never wrapped, and the label keeps the
			// last result.
			if (m_wrappedText.Length == 0 && m_textToWrap.Length > 0)
			{
				m_wrappedText = GetWrappedText(m_label, m_textToWrap, NumLines);
			}
			
			if (m_label.text != m_wrappedText)
			{
				SetText(m_wrappedText);
			}
		}
	}
	
	private string GetWrappedText(UILabel label, string text, int numLines)
	{
		// Replace non-breaking spaces with normal ones
		text = text.Replace((char)160, ' ');
		
		string wrappedText = string.Empty;
		
		label.Wrap(text, out wrappedText);
		
		string[] lines = wrappedText.Split(new char[]{'\n'}); // windows format newlines should still be ok

		// With NumLines 4 and one wrapped line, difference is 3; integer division gives 1, so one
		// newline is added on each side, making three lines. Negative differences add none.
		int difference = numLines - lines.Length;
		
		for (int i = Mathf.FloorToInt(difference/2); i > 0; --i)
		{
			wrappedText = "\n" + wrappedText + "\n"; // padding it out to center the text
		}
		
		return wrappedText;
	}
	
	// So we keep it from wrapping the text repeatedly.
	void OnBecameInvisible()
	{
	}
	
	private void SetText(string newtext)
	{
		if (m_label != null)
		{
			m_label.text = newtext;
		}
		
	}
}
