// Stand-in for the EZ GUI plug-in: Sprite, a sprite showing one area of its material
// (the plug-in's class in the global namespace, not UnityEngine.Sprite).
public class Sprite : SpriteBase
{
}
