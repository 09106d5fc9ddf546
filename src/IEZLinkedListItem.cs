/// <summary>
/// Lets an item of type T hold previous and next links as a doubly linked node.
/// </summary>
public interface IEZLinkedListItem<T>
{
	T prev { get; set; }
	T next { get; set; }
}
