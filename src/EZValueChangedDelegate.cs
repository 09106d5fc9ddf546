/// <summary>
/// Value changed event. A subscription delegate for the OnValueChanged event list.
/// </summary>
public delegate void EZValueChangedDelegate( IUIObject obj );
