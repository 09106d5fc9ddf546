using UnityEngine;

public class RequiresQuality : MonoBehaviour {
	public int requiredQualityLevel;

	void OnEnable() {
		int qualityLevel = QualitySettings.GetQualityLevel();
		
		// We'll cap the quality control system to 2 to ensure some effects get disabled on the OUYA
		if (GameSession.hasInstance && GameSession.isOuyaBuild) {
			qualityLevel = Mathf.Min(qualityLevel, 2);
		}
		
		// The object is switched off when the level is too low. Nothing here switches it back on
		// if the quality is raised later.
		if (requiredQualityLevel > qualityLevel) {
			gameObject.SetActive(false);
		}
	}
}
