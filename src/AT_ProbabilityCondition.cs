/*
 * Each Process call rolls a uniform random number and marks the condition met when it falls below
 * m_probability.
 */
using UnityEngine;

[System.Serializable]
public class AT_ProbabilityCondition : AT_TransitionCondition 
{
    public float m_probability;
    
    public AT_ProbabilityCondition()
    {
        m_conditionType = AT_TransitionCondition.ConditionType.kProbability;
    }
    
    public override void Process(float timeDelta)
    {
        float number = Random.Range(0.0f, 1.0f);
        // With 0.25, roughly one call in four sets the flag; nothing here clears it.
        if(number < m_probability)
        {
            m_conditionMet = true;
        }
    }
}
