// Stand-in for the EZ GUI plug-in: IEZDragDrop, an object that takes part in drag and drop.
// The scripts name it only as a base of IUIContainer, so it asks for nothing more.
public interface IEZDragDrop
{
}
