/*
 * Declares a callback that returns a Unity object for a path and a requested type.
 */
using UnityEngine;

public delegate UnityEngine.Object AssetLoaderDelegate( string path, System.Type type );
