using UnityEngine;

public class TapHandler : MonoBehaviour 
	{
		public string MethodToCall = "OnTapped";
		public string TappableTag = string.Empty;
		
		void Start()
		{
			UICamera.fallThrough = this.gameObject;
		}
			
		void OnClick() {
		    RaycastHit hitInfo;
		    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		    if (Physics.Raycast(ray, out hitInfo, 100f)) {
		        GameObject item = hitInfo.transform.gameObject as GameObject;
				if (TappableTag == string.Empty || TappableTag == item.tag) {
					Common.logDebug("tapped " + item.name);
		        	MonoBehaviour inst = item.GetComponent(typeof(MonoBehaviour)) as MonoBehaviour;
					if (inst) {
						inst.Invoke( MethodToCall, 0f );
					}
				}
		    }
		}
	}
