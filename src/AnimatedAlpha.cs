using UnityEngine;

[RequireComponent(typeof(AutoSpriteBase))]
public class AnimatedAlpha : MonoBehaviour {
    private AutoSpriteBase thisSpriteBase;


	// Use this for initialization
	void Start () 
	{
        thisSpriteBase = GetComponent<AutoSpriteBase>();	
	}

    // Update is called once per frame
    void Update()
    {
        thisSpriteBase.SetColor(thisSpriteBase.color);
    }
}
