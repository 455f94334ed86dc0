/*
 * At Start, places NumDots copies of DotPrefab evenly on the straight line from this object to
 * Target. Each dot is parented to this object's parent at unit local scale.
 */
using UnityEngine;

public class DotTrail : MonoBehaviour 
{
	public GameObject DotPrefab;
	public Transform Target;
	public int NumDots = 1;

	void Start () 
	{
		if (DotPrefab != null && Target != null && NumDots > 0)
		{
			CreateDots();
		}
	}
	
	private void CreateDots()
	{
		Vector3 ourpos = transform.position;
		Vector3 targpos = Target.position;
	
		// NumDots 3 gives interval 0.25, so dots sit at 0.25, 0.5 and 0.75 of the way, never on
		// either end.
		float intervalSize = 1.0f / (NumDots + 1);
		float proportion = intervalSize;
		
		for (int i = 1; i <= NumDots; ++i)
		{
			Vector3 position = Vector3.Lerp(ourpos, targpos, proportion);
			GameObject dot = Instantiate(DotPrefab, position, Quaternion.identity) as GameObject;
			dot.transform.parent = transform.parent;
			dot.transform.localScale = new Vector3(1f, 1f, 1f);
			proportion = proportion + intervalSize;
		}
	}
}
