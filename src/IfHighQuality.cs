/*
 * Keeps this object active only while the high-quality setting is on, following every change until
 * destroyed.
 */
using UnityEngine;

public class IfHighQuality : MonoBehaviour {
	
	void Start () {
		OnQualityChanged(SavedGameState.HighQuality);
		SavedGameState.QualityChanged += OnQualityChanged;
	}
	
	void OnDestroy() {
		SavedGameState.QualityChanged -= OnQualityChanged;
	}
	
	void OnQualityChanged(bool highQuality)
	{
		gameObject.SetActive(highQuality);
	}
}
