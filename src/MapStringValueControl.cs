using UnityEngine;


public class MapStringValueControl : MenuElementValueDisplay {
	
	[SerializeField]
	private MenuElement mapSelectElement;
	
	[SerializeField]
	private SpriteText _text;
	
	[SerializeField]
	private MeshRenderer _mapImageRenderer = null;
	
	[SerializeField]
	private MenuElement _startButton;
	
	[SerializeField]
	private MeshRenderer _lockIconRenderer;
	
	
	/// <summary>
	/// Resets the picker to the first map and clamps its range to the maps in LevelMetadata, then
	/// refreshes the display so text, lock icon and image match index 0.
	/// </summary>
	private void OnMenuShown() {
		mapSelectElement.minValue = 0;
		mapSelectElement.maxValue = LevelMetadata.instance.multiplayerMaps.Length - 1;
		mapSelectElement.intValue = 0;
		
		OnDisplayValueChanged(mapSelectElement);
	}
	
	
	// This function is called when the value of the base MenuElement is changed
	public override void OnDisplayValueChanged(MenuElement element)
	{
		if(_mapImageRenderer == null) return;
		
		// maxValue is the last map's index, so only with no maps at all is it below 0.
		if(element.maxValue < 0) {
			_text.Text = string.Empty + Color.red + "No levels found!";
			return;
		}
		
		LevelMetadata.MultiplayerLevelDetails mapDetails 
			= LevelMetadata.instance.multiplayerMaps[element.ValueHolder.intValue];
		_text.Text =  mapDetails.displayName;
		
		// Locked maps keep the name and image visible but disable the start button and show the
		// lock icon.
		if(!GameSession.isGameUnlocked && mapDetails.fullversionLevel) {
			_startButton.elementEnabled = false;
			_lockIconRenderer.gameObject.SetActive(true);
		} else {
			_startButton.elementEnabled = true;
			_lockIconRenderer.gameObject.SetActive(false);
		}
		
		_mapImageRenderer.enabled = true;
		_mapImageRenderer.material = mapDetails.mapImage;
	}
}
