/*
 * Singleton holding a quality level: Medium by default, forced to Low in Awake outside the editor.
 */
using UnityEngine;

public class GameInfo : SingletonBehaviour<GameInfo>
{
    public QualityLevel qualityLevel = QualityLevel.Medium;

    public override void Awake()
    {
        base.Awake();

        if(Application.isEditor)
        {
            
        }
        else
        {
            qualityLevel = QualityLevel.Low;
        }
    }
}
