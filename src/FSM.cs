using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A state machine run as a coroutine: UpdateRoutine runs the current state's routine, again each
/// frame once it ends, and drops it as soon as the state changes while it waits.
/// </summary>
public class FSM<TState>
{
	public delegate void StateChangeHandler(TState oldState, TState newState);

	/// <summary>
	/// Fired as the state changes, with the state left and the state entered.
	/// </summary>
	public event StateChangeHandler onStateEnter;

	public Dictionary<TState, Func<IEnumerator>> onStateUpdate = new Dictionary<TState, Func<IEnumerator>>();

	/// <summary>
	/// While false no state routine runs; the state can still be changed.
	/// </summary>
	public bool enabled = true;

	private TState _state;

	public FSM(TState initialState)
	{
		_state = initialState;
	}

	public TState state
	{
		get { return _state; }
		set
		{
			if (EqualityComparer<TState>.Default.Equals(_state, value))
			{
				return;
			}
			TState oldState = _state;
			_state = value;
			if (onStateEnter != null)
			{
				onStateEnter(oldState, value);
			}
		}
	}

	public IEnumerator UpdateRoutine()
	{
		while (true)
		{
			Func<IEnumerator> routineFor;
			if (!enabled || !onStateUpdate.TryGetValue(_state, out routineFor) || routineFor == null)
			{
				yield return null;
				continue;
			}
			TState runningState = _state;
			IEnumerator routine = routineFor();
			bool interrupted = false;
			while (routine != null && routine.MoveNext())
			{
				yield return routine.Current;
				if (!EqualityComparer<TState>.Default.Equals(_state, runningState))
				{
					interrupted = true;
					break;
				}
			}
			// A routine that ran to its end waits a frame before the next one starts, so states
			// handing over to each other cannot loop within one frame.
			if (!interrupted)
			{
				yield return null;
			}
		}
	}
}
