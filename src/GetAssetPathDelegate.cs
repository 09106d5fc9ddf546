/// <summary>
/// Callback signature that takes a Unity object and returns a path string for it.
/// </summary>
public delegate string GetAssetPathDelegate(UnityEngine.Object asset);
