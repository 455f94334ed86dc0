using UnityEngine;

public class MoreGamesButton : MonoBehaviour
{
		public string iTunesURL;
		public string KindleURL;
		public string PlayURL;
	
		public void OnClick()
		{
				string url = string.Empty;
			
		#if UNITY_IPHONE
				url = iTunesURL;
		#elif UNITY_ANDROID
				{
					    AndroidJavaClass build = new AndroidJavaClass("android.os.Build");
					    if(build.GetStatic<string>("MANUFACTURER") == "Amazon")
							url = KindleURL;
						else
							url = PlayURL;
				}  
		#endif
  
				Application.OpenURL(url);  
		}	
}
