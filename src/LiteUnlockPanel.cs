using UnityEngine;

/// <summary>
/// The lite version's unlock offer; the purchase buttons only hold a reference to it.
/// </summary>
public class LiteUnlockPanel : MonoBehaviour
{
}
