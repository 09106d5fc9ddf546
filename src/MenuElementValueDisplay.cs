using UnityEngine;

/// <summary>
/// Shows a MenuElement's value. The element calls every display under it, and those it lists,
/// each time its value is set.
/// </summary>
public abstract class MenuElementValueDisplay : MonoBehaviour
{
	public abstract void OnDisplayValueChanged(MenuElement element);
}
