// Stand-in for the EZ GUI plug-in: PackedSprite, a sprite from a packed atlas.
public class PackedSprite : AutoSpriteBase
{
}
