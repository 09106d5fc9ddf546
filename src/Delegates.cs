/// <summary>
/// Declares a drag-and-drop callback that takes EZDragDropParams, and seven drag-drop event kinds.
/// </summary>
public delegate void EZDragDropDelegate( EZDragDropParams parms );

public enum EZDragDropEvent {
	Begin,
	Update,
	DragEnter,
	DragExit,
	Cancelled,
	CancelDone,
	Dropped,
}
