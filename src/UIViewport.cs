using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    Camera mCam;

    void Start()
    {
        mCam = camera;
        // Falls back to the main camera when none is assigned in the inspector.
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Screen y grows upward, so the bottom-right marker gives the bottom edge. Markers at
            // (100,600) and (500,200) on 1000x800 give rect (0.1, 0.25, 0.4, 0.5).
            Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
                (br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

            // Orthographic size shrinks with the viewport height, e.g. fullSize 1 and height 0.5
            // give 0.5.
            float size = fullSize * rect.height;

            // If the rectangle is different, update it
            if (rect != mCam.rect) mCam.rect = rect;

            // If the camera's size is different, update it
            if (mCam.orthographicSize != size) mCam.orthographicSize = size;
        }
    }
}
