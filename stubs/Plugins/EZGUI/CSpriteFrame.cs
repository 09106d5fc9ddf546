// Stand-in for the EZ GUI plug-in: CSpriteFrame, one frame of a sprite animation on its atlas.
using UnityEngine;

public class CSpriteFrame
{
	public Rect uvs = new Rect(0, 0, 1, 1);
}
