// Stand-in for the EZ GUI plug-in: EZDragDropParams, what a drag-and-drop delegate receives.
public struct EZDragDropParams
{
	public IUIObject dragObj;
	public POINTER_INFO ptr;
}
