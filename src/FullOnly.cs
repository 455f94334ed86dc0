using UnityEngine;

public class FullOnly : MonoBehaviour
{
}
