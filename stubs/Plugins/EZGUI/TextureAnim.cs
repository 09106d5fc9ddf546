// Stand-in for the EZ GUI plug-in: TextureAnim, a named sprite animation made of frames.
public class TextureAnim
{
	public string name;
	public CSpriteFrame[] spriteFrames = new CSpriteFrame[0];
}
