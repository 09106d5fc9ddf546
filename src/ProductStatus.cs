/// <summary>
/// Whether the store offers a product.
/// </summary>
public enum ProductStatus
{
	Available,
	Unavailable
}
