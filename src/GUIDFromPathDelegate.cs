/// <summary>
/// Callback signature that turns a path string into a string, used as path2Guid by
/// ISpriteAggregator.Aggregate.
/// </summary>
public delegate string GUIDFromPathDelegate(string path);
