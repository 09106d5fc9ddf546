/*
 * Condition that becomes met when SendRequest receives a string equal to m_request; the
 * parameterless constructor does not assign m_conditionType, which subclasses then set themselves.
 */
using UnityEngine;

[System.Serializable]
public class AT_RequestCondition : AT_TransitionCondition 
{
    [SerializeField]
    public string m_request = string.Empty;
    
    public AT_RequestCondition()
    {
        
    }
    
    public AT_RequestCondition(string request)
    {
        m_request = request;
        m_conditionType = AT_TransitionCondition.ConditionType.kRequest;
    }
    
    public void SendRequest(string request)
    {
        if(debug)
        {
            DebugUtils.Log("request received: " + request + " - desired: " + m_request);
        }
        // Exact, case-sensitive match; a non-matching request leaves an earlier met state
        // untouched.
        if(request == m_request)
        {
            if(debug)
            {
                DebugUtils.Log("condition met");
            }
            m_conditionMet = true;
        }
    }
    
    // never reset requests, because the callback may happen before the condition is first processed
    public override void PostProcess(float timeDelta)
    {
    }
}
