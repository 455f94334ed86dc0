/*
 * Empty component; its Start does nothing.
 */
using UnityEngine;

public class CouponEnable : MonoBehaviour 
{
	void Start () 
	{
	}
}
