/*
 * Links a from state to a to state and, on each Process call, reports whether every condition
 * holds while the from state is current. Trigger marks the transition as firing; while firing and
 * while the from state is transitioning, Process advances m_progress and cross-fades the two
 * states' local blend weights. Firing ends when progress reaches 1, when the from state becomes
 * current again, or when its actual blend weight hits zero, and each end force-resets the
 * conditions. Optional external requests go to the parent tree at blend start and end.
 */
using UnityEngine;
using System.Collections.Generic;


// This is the description of a transition between two states
public class AT_StateTransition : AT_Node 
{
    public float Progress
    {
        get
        {
            return m_progress;
        }
    }

    public bool Firing
    {
        get
        {
            return m_firing;
        }
    }

    
    [SerializeField]
    public AT_State m_fromState;
    [SerializeField]
    public AT_State m_toState;
    
    public Vector2 m_startConnection = new Vector2();
    public Vector2 m_endConnection = new Vector2();
    
    /// <summary>
    /// Each firing Process call adds timeDelta / m_transitionTime to progress; with 0.5 and a delta
    /// of 0.1, the blend completes after five calls.
    /// </summary>
    public float m_transitionTime = 1.0f;
    
    public bool fireRequestOnTransitionEnd = false;
    public string transitionEndRequest = string.Empty;
    public bool fireRequestOnTransitionStart = false;
    public string transitionStartRequest = string.Empty;
    
    public bool debug = false;
    
    [SerializeField]
    public List<AT_TransitionCondition> m_conditions = new List<AT_TransitionCondition>();
    
    private float m_progress = 0.0f;
    private bool valid = false;
    private bool m_firing = false;
    
    public AT_StateTransition(AT_State fromState, AT_State toState)
    {
        m_fromState = fromState;
        m_toState = toState;
        
        NodeType = AT_NodeType.kTransition;
    }
    
    public void AddCondition(AT_TransitionCondition condition)
    {
        m_conditions.Add(condition);
    }
    
    public void RemoveCondition(AT_TransitionCondition condition)
    {
        m_conditions.Remove(condition);
    }
    
    /// <summary>
    /// A condition not in the list gets index -1, clamps to 0 and is inserted at the front; the
    /// first item stays first.
    /// </summary>
    public void MoveConditionUp(AT_TransitionCondition condition)
    {
        int index = m_conditions.IndexOf(condition);
        index = Mathf.Clamp(index - 1, 0, m_conditions.Count - 1);
        m_conditions.Remove(condition);
        m_conditions.Insert(index, condition);
    }
    
    /// <summary>
    /// Index is taken before removal: in [a,b,c] moving b gives index 2, and after removal
    /// Insert(2) yields [a,c,b]; the last item clamps back to its own slot.
    /// </summary>
    public void MoveConditionDown(AT_TransitionCondition condition)
    {
        int index = m_conditions.IndexOf(condition);
        index = Mathf.Clamp(index + 1, 0, m_conditions.Count - 1);
        m_conditions.Remove(condition);
        m_conditions.Insert(index, condition);
    }
    
    /// <summary>
    /// Inserting first shifts oldCond one slot right, so newCond takes its position once oldCond is
    /// removed.
    /// </summary>
    public void ReplaceCondition(AT_TransitionCondition oldCond, AT_TransitionCondition newCond)
    {
        int index = m_conditions.IndexOf(oldCond);
        m_conditions.Insert(index, newCond);
        RemoveCondition(oldCond);
    }
    
    public bool Process(float timeDelta)
    {
        if(m_fromState == null)
        {
            // Without a from state the transition never validates and its progress is left
            // unchanged.
            return false;
        }
        
        // if the from state is current, then run 
        if(m_fromState.Current)
        {
            // A from state that is current again cuts the blend short, which resets the
            // conditions as a finished blend does.
            if(m_firing)
            {
                m_firing = false;
                ResetConditions(true);
            }
            
            valid = AreConditionsMet(timeDelta);
            
            // Per-condition cleanup runs only on calls where the conditions were evaluated.
            PostProcess (timeDelta);
        }
        else
        {
            // While the from state blends out, only conditions flagged
            // m_resetWhenFromStateNotCurrent are cleared.
            if(m_fromState.Transitioning)
            {
                ResetConditions(false);
            }
            
            
            // Firing ends once the from state has fully faded out, as a finished blend does.
            if(m_fromState.ActualBlendWeight == 0 && m_firing)
            {
                m_firing = false;
                ResetConditions(true);
            }
            
            // A from state that is not current can never validate the transition.
            valid = false;
        }
        
        if(m_fromState.Transitioning && m_firing)
        {
            // update the progress, fade in and out on the animations
            float progressDelta = timeDelta / m_transitionTime;
            m_progress += progressDelta;
            m_progress = Mathf.Clamp(m_progress, 0.0f, 1.0f);
            
            // The two local weights sum to 1; a to state that another transition has left
            // is blended out by that one.
            m_fromState.SetLocalBlendWeight(1.0f - m_progress);
            if(m_toState.Current)
                m_toState.SetLocalBlendWeight(m_progress);
            
            // stop
            if(m_progress >= 1.0f)
            {
                // The end request goes out before the firing state is reset.
                if(this.fireRequestOnTransitionEnd)
                    m_ParentTree.SendExternalRequest(transitionEndRequest);
                
                m_progress = 0.0f;
                valid = false;
                m_firing = false;
                
                ResetConditions(true);
            }
        }
        else
        {
            // Any call outside an active blend zeroes progress, so an interrupted or
            // not-yet-started blend begins from 0.
            m_progress = 0;
        }
        
        return valid;
    }
    
    /// <summary>
    /// Only marks firing; progress advances on later Process calls while the from state is
    /// transitioning, but the start request is sent immediately.
    /// </summary>
    public void Trigger()
    {
        m_firing = true;
        if(this.fireRequestOnTransitionStart)
            m_ParentTree.SendExternalRequest(transitionStartRequest);
    }
    
    private void PostProcess(float timeDelta)
    {
        if(m_conditions != null)
        {
            foreach (AT_TransitionCondition con in m_conditions) 
            {
                if(con != null)
                {
                    con.PostProcess(timeDelta);
                }
            }
        }
    }
    
    /// <summary>
    /// With force true every non-null condition resets; with force false only those flagged
    /// m_resetWhenFromStateNotCurrent do.
    /// </summary>
    public void ResetConditions(bool force)
    {
        if (m_conditions != null ) 
        {
            foreach (AT_TransitionCondition cond in m_conditions) 
            {
                if(cond != null)
                {
                    if((!force && cond.m_resetWhenFromStateNotCurrent) || force)
                    {
                        if(cond.debug)
                        {
                            DebugUtils.Log("" + force + " - " + cond.m_resetWhenFromStateNotCurrent);
                        }
                        cond.ResetCondition();
                    }
                }
            }
        }   
    }
    
    /// <summary>
    /// Stops processing after the first failure, so later conditions skip their Process for that
    /// call, e.g. a timer after a failing request does not accumulate. A null or empty list counts
    /// as met.
    /// </summary>
    private bool AreConditionsMet(float timeDelta)
    {
        bool valid = true;
        if(m_conditions != null)
        {
            foreach (AT_TransitionCondition cond in m_conditions) 
            {
                if(cond != null && valid)
                {
                    // check coniditions
                    cond.Process(timeDelta);
                    if(cond.IsConditionMet() == false)
                    {
                        valid = false;
                    }
                }
            }
        }
        
        return valid;
    }
    
    public void SendRequest(string request)
    {
        // Requests are forwarded only while the from state is transitioning; non-request
        // conditions fail the as-cast and are skipped.
        if(m_fromState != null && m_fromState.Transitioning)
        {
            foreach(AT_TransitionCondition cond in m_conditions)
            {
                AT_RequestCondition reqCond = cond as AT_RequestCondition;
                if(reqCond != null)
                {
                    reqCond.SendRequest(request);
                }
            }
        }
    }
}
