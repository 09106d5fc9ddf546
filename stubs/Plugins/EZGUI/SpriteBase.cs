// Stand-in for the EZ GUI plug-in: SpriteBase, a sprite that can play frame animations.
public abstract class SpriteBase : SpriteRoot
{
}
