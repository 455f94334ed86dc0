/*
 * Empty type marked obsolete as an error, so any remaining reference to it fails to compile and
 * points to ShopPanel.
 */
using System;
using UnityEngine;

[Obsolete("ShopPanelManager has been replaced by ShopPanel", true)]
public class ShopPanelManager : MonoBehaviour 
{
}
