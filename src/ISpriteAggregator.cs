/*
 * Describes a sprite source that Aggregate fills using path and GUID converters and an asset
 * loader. It then exposes source textures, sprite frames, a default frame and a packed material
 * with error text.
 */
using System;
using UnityEngine;

public delegate UnityEngine.Object LoadAssetDelegate( string path, Type type );

public interface ISpriteAggregator
{
	void Aggregate( PathFromGUIDDelegate guid2Path, LoadAssetDelegate load, GUIDFromPathDelegate path2Guid );

	Texture2D[] SourceTextures { get; }
	CSpriteFrame[] SpriteFrames { get; }

	Material GetPackedMaterial( out string errString );

	CSpriteFrame DefaultFrame { get; }

	void SetUVs( Rect uvs );

	GameObject gameObject { get; }
	bool DoNotTrimImages { get; }
}
