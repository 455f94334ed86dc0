/*
 * Hides its game object from the Hierarchy each time it is enabled, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VPaintEditorBehaviour : MonoBehaviour {
	public void OnEnable() {
		gameObject.hideFlags = HideFlags.HideInHierarchy;
	}
}
