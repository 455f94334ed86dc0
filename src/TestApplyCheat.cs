/*
 * Declares an empty component with no fields or behaviour at all.
 */
using UnityEngine;

public class TestApplyCheat : MonoBehaviour 
{
}
