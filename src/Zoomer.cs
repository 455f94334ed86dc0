/*
 * Scales this object to a zoom level through a TweenScale. The zoom is driven by a two-finger
 * pinch, by dragging with the middle mouse button away from the screen centre, or by the zoom
 * keys. Every change goes through Zoom, which clamps the value and starts a tween from the current
 * scale. During and after the tween, the code keeps the parent scroll view within bounds and, when
 * ReCenter is set, centres on the UICenterOnChild's current child.
 */
using UnityEngine;

[RequireComponent(typeof(TweenScale))]

/// <summary>
/// Added pinch and zoom functionality.
/// </summary>

public class Zoomer : MonoBehaviour
{
	const int ZoomMouseButton = 2;

	public float MaxZoom = 1f;
	public float MinZoom = 0.5f;
	/// <summary>
	/// Each key press multiplies or divides the zoom by this factor. Since 1.0905^8 is about 2,
	/// eight ZoomOut steps go from MaxZoom 1 to MinZoom 0.5.
	/// </summary>
	public float ZoomFactor = 1.0905f;
	public bool ReCenter = true;
	public KeyCode ZoomInKey = KeyCode.Comma;
	public KeyCode ZoomOutKey = KeyCode.Period;
	
	float currentZoom = 1f;
	private TweenScale tweener;
	private UICenterOnChild centerer;

	public float Zoom
	{
		get { return currentZoom; }
		set
		{
			var target = Mathf.Clamp(value, MinZoom, MaxZoom);
			// Skips when the clamped target equals the current zoom, for example ZoomIn at
			// MaxZoom, so no tween restarts.
			if (Mathf.Approximately(currentZoom, target))
				return;
			
			currentZoom = target;
			tweener.from = transform.localScale;
			tweener.to = new Vector3(currentZoom, currentZoom, 1f);
			tweener.ResetToBeginning();
			TryToRecenter();
			tweener.PlayForward();
		}
	}

	public void ZoomIn()
	{
		Zoom *= ZoomFactor;
	}

	public void ZoomOut()
	{
		Zoom /= ZoomFactor;
	}
	
	void Awake()
	{
		tweener = gameObject.GetComponent<TweenScale>();
		tweener.SetOnFinished(TryToRecenter);
		
		centerer = gameObject.GetComponent<UICenterOnChild>();
	}
	
	float initialPinchDistance;
	float initialPinchZoom;
	bool pinching;
	
	// Update is called once per frame
	void Update()
	{
		if (pinching)
		{
			// The pinch ends when neither two fingers nor the zoom mouse button hold it; a new one
			// starts over from the current zoom.
			if (Input.touchCount == 2)
			{
				PinchZoom();
			}
			else if (Input.GetMouseButton(ZoomMouseButton))
			{
				MouseZoom();
			}
			else
			{
				EndPinching();
			}
		}
		else
		{
			if (Input.touchCount == 2)
				BeginPinching();
			else if (Input.GetMouseButtonDown(ZoomMouseButton))
				BeginPinchingWithMouse();
		}
		
		if (Input.GetKeyDown(ZoomInKey))
			ZoomIn();
		if (Input.GetKeyDown(ZoomOutKey))
			ZoomOut();
		
		// Keeps the view in bounds while the tween runs; the SetOnFinished callback from Awake
		// does this once more when the tween ends.
		if (tweener.tweenFactor < 0.99f)
		{
			TryToRecenter();
		}
	}
	
	void OnDoubleClick()
	{
		EndPinching();
		Zoom = 1f;
	}
	
	void BeginPinching()
	{
		initialPinchDistance = (Input.touches[0].position - Input.touches[1].position).magnitude;
		initialPinchZoom = currentZoom;
		pinching = true;
	}
	
	void BeginPinchingWithMouse()
	{
		Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		Vector2 screenCenter = new Vector2((Screen.width / 2), (Screen.height / 2));
		
		initialPinchDistance = (mousePos - screenCenter).magnitude;
		initialPinchZoom = currentZoom;
		pinching = true;
	}
	
	void PinchZoom()
	{
		// Scales the zoom from the start of the pinch by the ratio of finger distances. For
		// example, starting at zoom 0.8 with fingers 200 px apart, a spread of 250 px gives 0.8 *
		// 250 / 200 = 1.0.
		Zoom = initialPinchZoom * (Input.touches[0].position - Input.touches[1].position).magnitude / initialPinchDistance;
	}
	
	void MouseZoom()
	{
		Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		Vector2 screenCenter = new Vector2((Screen.width / 2), (Screen.height / 2));
		
		// Uses the same ratio as PinchZoom, but with the mouse's distance from the screen centre
		// in place of the finger spread.
		Zoom = initialPinchZoom * (mousePos - screenCenter).magnitude / initialPinchDistance;
	}
	
	void EndPinching()
	{
		pinching = false;
	}
	
	void TryToRecenter()
	{
		UIScrollView scrollView = transform.GetComponentInParent<UIScrollView>();
		if (scrollView)
		{
			scrollView.UpdateScrollbars(true);
			scrollView.RestrictWithinBounds(true);
		}
		
		if (centerer != null && centerer.centeredObject != null)
		{
			Transform currentCenter = centerer.centeredObject.transform;
			if(ReCenter)
			{
				centerer.CenterOn(currentCenter);
			}
		}
	}
}
