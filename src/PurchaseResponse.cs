/// <summary>
/// The outcome of a purchase that a purchase system reports to its caller. Busy means another
/// request is still running.
/// </summary>
public enum PurchaseResponse
{
	Successful,
	Failed,
	Busy,
	Error
}
