/*
 * Logs the GameObject name of the current UIButton whenever OnClicked runs.
 */
using UnityEngine;

public class TestLogClicked : MonoBehaviour 
{
    public void OnClicked()
    {
        Common.logDebug("Clicked " + UIButton.current.gameObject.name);
    }
}
