// Stand-in for the EZ GUI plug-in: IUIListObject, an item of a UIScrollList.
public interface IUIListObject : IUIObject
{
	SpriteText TextObj { get; }
	string Text { get; set; }
}
