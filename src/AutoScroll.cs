/*
 * Waits DelaySeconds after being enabled or relocalized, then moves the sibling UIScrollView's
 * content by a positive y of ScrollRate screen heights per second until it reaches its bounds. Any
 * drag by the user stops the automation until the next Reset.
 */
using UnityEngine;

public class AutoScroll : MonoBehaviour
{
	public float DelaySeconds = 2;
	public float ScrollRate = 0.1f;
	
	private UIScrollView Scroller;
	private float CountDown;
	private bool Scrolling;
	private bool hasDragged;

	void Awake()
	{
		Scroller = gameObject.GetComponent<UIScrollView>();
	}
	
	void Reset()
	{
		Scroller = gameObject.GetComponent<UIScrollView>();
		Scroller.ResetPosition();
		Scroller.RestrictWithinBounds(false);
		Scrolling = false;
		CountDown = DelaySeconds;
		hasDragged = false;
	}
	
	void OnEnable()
	{
		Reset();
	}
	
	void OnLocalize()
	{
		Reset();
	}
	
	void Update()
	{
		if(Scroller.isDragging)
		{
			hasDragged = true;
		}
		
		if(!hasDragged)
		{
			if(Scrolling && !Scroller.isDragging)
			{
				Scroller.MoveRelative(new Vector3(0, ScrollRate * Screen.height * Time.deltaTime, 0));
				// RestrictWithinBounds(false) returns true when it had to pull the content back,
				// which is taken as reaching the end.
				if(Scroller.RestrictWithinBounds(false))
				{
					Scrolling = false;
					Common.logDebug("Stopped Scrolling");
				}
			}
			else if(CountDown > 0)
			{
				CountDown -= Time.deltaTime;
				if(CountDown <= 0)
				{
					Scrolling = true;
				    Scroller.RestrictWithinBounds(true);
					Common.logDebug("Started Scrolling");
				}
			}
		}
	}
}
