using UnityEngine;

[RequireComponent(typeof(UIScrollView))]
public class AutoFitScrollView : MonoBehaviour 
{
	
	/// <summary>
	/// Delay gives the grid time to reposition before bounds are measured.
	/// </summary>
	public float Delay = 0.1f; // Add a delay before we do it to give the grid time to reposition
	
	void Start()
	{
		Invoke("AutoFit", Delay);	
	}
	
	public void AutoFit()
	{
		UIScrollView scrollView = gameObject.GetComponent<UIScrollView>(); // Get the scrollview to work with
		scrollView.UpdateScrollbars(true); // Reinitialise the bounds of the scrollview
		// Snaps the content back inside the bounds it now fits.
		scrollView.RestrictWithinBounds(true, true, true);
	}
}
