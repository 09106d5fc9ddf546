using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A state machine over the clips of a legacy Animation. Each update it fires the first transition
/// out of the current state whose conditions are met, blends the states by the transitions'
/// progress, and plays each state's clips with their share of the weight. Requests (SendRequest)
/// reach the transitions whose from state is current or still blending out.
/// </summary>
public class AnimationTree : MonoBehaviour
{
	/// <summary>
	/// Named float values that the game sets and the states' blends and speeds read.
	/// </summary>
	public class Variables
	{
		private Dictionary<string, float> _values = new Dictionary<string, float>();

		public void SetValue(string name, float value)
		{
			_values[name] = value;
		}

		/// <summary>
		/// 0 for a variable that was never set.
		/// </summary>
		public float GetValue(string name)
		{
			float value;
			return _values.TryGetValue(name, out value) ? value : 0.0f;
		}
	}

	[SerializeField] private Animation _animation;

	/// <summary>
	/// While this renderer is not visible the tree does not update. Null always updates.
	/// </summary>
	public Renderer _renderer;

	/// <summary>
	/// The states of the machine; the first is the one it starts in.
	/// </summary>
	public List<AT_State> m_states = new List<AT_State>();

	public List<AT_StateTransition> m_transitions = new List<AT_StateTransition>();

	/// <summary>
	/// Raised in LateUpdate, after the clips have posed the model, so handlers can adjust the pose.
	/// </summary>
	public event Action onAnimationUpdated;

	private Variables _controlVariables = new Variables();
	private List<string> _pendingRequests = new List<string>();
	private Dictionary<AnimationState, float> _weights = new Dictionary<AnimationState, float>();
	private AnimationEventController _eventController;
	private bool _updated;
	private bool _initialised;

	public Variables ControlVariables
	{
		get { return _controlVariables; }
	}

	public Animation targetAnimation
	{
		get { return _animation; }
	}

	internal AnimationEventController eventController
	{
		get { return _eventController; }
	}

	private void Start()
	{
		Initialise();
	}

	/// <summary>
	/// Runs once, before the first update or request, so that the graph and the Animation can be
	/// set after the component was added.
	/// </summary>
	private void Initialise()
	{
		if (_initialised)
		{
			return;
		}
		_initialised = true;

		if (_animation == null)
		{
			_animation = GetComponentInChildren<Animation>();
		}
		_eventController = GetComponentInChildren<AnimationEventController>();

		CloneGraph();

		if (m_states.Count > 0)
		{
			m_states[0].SetCurrent(true);
			m_states[0].SetLocalBlendWeight(1.0f);
			m_states[0].SetActualBlendWeight(1.0f);
		}
	}

	/// <summary>
	/// Copies of the tree's object share the node objects with it, so each tree makes its own
	/// copies of its states, transitions and conditions before it runs.
	/// </summary>
	private void CloneGraph()
	{
		Dictionary<AT_State, AT_State> copies = new Dictionary<AT_State, AT_State>();
		List<AT_State> states = new List<AT_State>();
		foreach (AT_State state in m_states)
		{
			AT_State copy = (AT_State)state.Clone();
			copy.SetParentTree(this);
			copies[state] = copy;
			states.Add(copy);
		}

		List<AT_StateTransition> transitions = new List<AT_StateTransition>();
		foreach (AT_StateTransition transition in m_transitions)
		{
			AT_StateTransition copy = (AT_StateTransition)transition.Clone();
			copy.m_fromState = (transition.m_fromState != null && copies.ContainsKey(transition.m_fromState)) ? copies[transition.m_fromState] : null;
			copy.m_toState = (transition.m_toState != null && copies.ContainsKey(transition.m_toState)) ? copies[transition.m_toState] : null;
			copy.m_conditions = transition.m_conditions.ConvertAll(condition => (condition != null) ? condition.Clone() : null);
			copy.SetParentTree(this);
			transitions.Add(copy);
		}

		m_states = states;
		m_transitions = transitions;
	}

	/// <summary>
	/// Passes the request to every transition at once; each takes it only while its from state is
	/// current or blending out.
	/// </summary>
	public void SendRequest(string request)
	{
		Initialise();
		foreach (AT_StateTransition transition in m_transitions)
		{
			transition.SendRequest(request);
		}
	}

	/// <summary>
	/// For requests that the tree's own transitions send when they start or end: held and delivered
	/// at the start of the next update, once the transition's to state is current, so that a
	/// transition can hand over to the next one.
	/// </summary>
	public void SendExternalRequest(string request)
	{
		if (!string.IsNullOrEmpty(request))
		{
			_pendingRequests.Add(request);
		}
	}

	private bool isCulled
	{
		get { return _renderer != null && !_renderer.isVisible; }
	}

	private void Update()
	{
		_updated = false;
		Initialise();
		if (isCulled || m_states.Count == 0)
		{
			return;
		}

		float timeDelta = GameTime.deltaTime;

		string[] requests = _pendingRequests.ToArray();
		_pendingRequests.Clear();
		foreach (string request in requests)
		{
			SendRequest(request);
		}

		// One transition out of the current state at most per update.
		bool fired = false;
		foreach (AT_StateTransition transition in m_transitions)
		{
			if (transition.Process(timeDelta) && !fired && transition.m_toState != null)
			{
				fired = true;
				transition.m_fromState.SetCurrent(false);
				transition.m_toState.SetCurrent(true);
				transition.m_toState.Restart();
				transition.Trigger();
			}
		}

		float totalWeight = 0.0f;
		foreach (AT_State state in m_states)
		{
			totalWeight += state.LocalBlendWeight;
		}
		foreach (AT_State state in m_states)
		{
			state.SetActualBlendWeight((totalWeight > 0.0f) ? state.LocalBlendWeight / totalWeight : (state.Current ? 1.0f : 0.0f));
		}

		_weights.Clear();
		foreach (AT_State state in m_states)
		{
			if (state.ActualBlendWeight > 0.0f)
			{
				state.Evaluate(state.ActualBlendWeight, timeDelta);
			}
		}
		ApplyWeights();
		_updated = true;
	}

	internal void AddAnimationWeight(AnimationState state, float weight, float time)
	{
		float total;
		_weights.TryGetValue(state, out total);
		_weights[state] = total + weight;
		state.time = time;
	}

	/// <summary>
	/// Every clip of the Animation gets the weight the states gave it this update; clips no state
	/// plays are switched off. The tree moves the clips' time itself, so their own speed is 0 and
	/// they never stop on their own.
	/// </summary>
	private void ApplyWeights()
	{
		if (_animation == null)
		{
			return;
		}
		foreach (AnimationState state in _animation)
		{
			float weight;
			_weights.TryGetValue(state, out weight);
			state.weight = weight;
			state.enabled = weight > 0.0f;
			state.speed = 0.0f;
			state.wrapMode = WrapMode.ClampForever;
		}
	}

	private void LateUpdate()
	{
		if (_updated && onAnimationUpdated != null)
		{
			onAnimationUpdated();
		}
	}
}
