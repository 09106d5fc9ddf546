/// <summary>
/// Callback signature that receives an IKeyFocusable control and returns nothing.
/// </summary>
public delegate void EZKeyboardCommitDelegate( IKeyFocusable control );
