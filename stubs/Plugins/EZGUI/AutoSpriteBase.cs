// Stand-in for the EZ GUI plug-in: AutoSpriteBase, a sprite whose frames are packed into an atlas.
public abstract class AutoSpriteBase : SpriteBase
{
}
