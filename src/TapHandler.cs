/*
 * Receives clicks that no UI widget handled, raycasts from the main camera through the pointer up
 * to 100 units, and on a hit whose tag matches, or any tag when TappableTag is empty, calls
 * MethodToCall on the first component that declares it.
 */
using UnityEngine;

public class TapHandler : MonoBehaviour 
	{
		public string MethodToCall = "OnTapped";
		public string TappableTag = string.Empty;
		
		void Start()
		{
			// Makes this object UICamera's fall-through target for events no widget consumed.
			UICamera.fallThrough = this.gameObject;
		}
			
		void OnClick() {
		    RaycastHit hitInfo;
		    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		    if (Physics.Raycast(ray, out hitInfo, 100f)) {
		        GameObject item = hitInfo.transform.gameObject;
				if (TappableTag == string.Empty || TappableTag == item.tag) {
					Common.logDebug("tapped " + item.name);
		        	// Reflection also finds non-public instance methods, and the first matching
		        	// component in GetComponents order wins.
		        	MonoBehaviour inst = System.Array.Find(item.GetComponents<MonoBehaviour>(), m => m.GetType().GetMethod(MethodToCall, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
					if (inst) {
						// Invoke calls the method by name with no arguments.
						inst.Invoke( MethodToCall, 0f );
					}
				}
		    }
		}
	}
