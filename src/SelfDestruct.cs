/*
 * Gives a GameObject a public method that destroys that same object.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour 
{
    public void destroy()
    {
        Destroy(gameObject);
    }
}
