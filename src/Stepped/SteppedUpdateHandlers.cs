using UnityEngine;
using System;
using System.Collections.Generic;

namespace Stepped
{
	/// <summary>
	/// wrapper class that allows you to only run one update per object per frame but still treat it as if
	/// it was run every frame.
	/// </summary>
	class SteppedFunctionWrapper
	{
		public SteppedUpdateFunction function;
		public float timeDeltaSinceLastUpdate;
		public bool useGameTime;
	}


	/// <summary>
	/// handles the details of stepping and notifying using the game or unity timescale
	/// </summary>
	class SteppedDetails
	{
		public Type type;
		public List<SteppedFunctionWrapper> functions = new List<SteppedFunctionWrapper>();
		/// <summary>
		/// how many frames between updates
		/// </summary>
		public float framesBetweenUpdates = 1f;

		/// <summary>
		/// running total that handles differing float values per frame like 1.25
		/// </summary>
		float _numToExecuteEachFrame;

		/// <summary>
		/// running total that allows for easier handling of partial remaining lookups
		/// </summary>
		float _totalExecutionCounter;

		/// <summary>
		/// running total of executions since we last executed
		/// </summary>
		int _executionCounter;


		public void AddFunction( SteppedUpdateFunction function, bool useGameTime = false )
		{
			SteppedFunctionWrapper sf = new SteppedFunctionWrapper();
			sf.function = function;
			sf.useGameTime = useGameTime;
			functions.Add( sf );

			// Example: 3 functions every 2 frames gives 1.5 per frame, so frame one runs 1
			// function and frame two runs 2.
			_numToExecuteEachFrame = functions.Count / framesBetweenUpdates;
			// Any change in membership restarts the rotation at the first function.
			_totalExecutionCounter = 0;
			_executionCounter = 0;
		}


		public void RemoveFunction( SteppedUpdateFunction function )
		{
			int functionIndex = -1;
			for( int i = 0; i < functions.Count; i++ )
			{
				// Delegate equality matches the same method on the same target object, so a
				// re-created delegate for that method is still found.
				if( functions[i].function == function )
				{
					functionIndex = i;
					break;
				}
			}

			if( functionIndex != -1 )
			{
				functions.RemoveAt( functionIndex );

				_numToExecuteEachFrame = functions.Count / framesBetweenUpdates;
				_totalExecutionCounter = 0;
				_executionCounter = 0;
			}
		}



		public void ExecuteSteppedUpdate()
		{
			var count = functions.Count;
			if( count == 0 )
				return;

			// Every function gathers time each frame, so whichever one runs receives the whole
			// time since its own last call.
			for( var i = 0; i < count; i++ )
			{
				if( functions[i].useGameTime )
					functions[i].timeDeltaSinceLastUpdate += GameTime.deltaTime;
				else
					functions[i].timeDeltaSinceLastUpdate += Time.deltaTime;
			}
			
			
			if( _numToExecuteEachFrame == 0 )
				_numToExecuteEachFrame = 1;

			// increase the total amount we need to execute this frame and figure out how many whole functions we are going to execute
			_totalExecutionCounter += _numToExecuteEachFrame;
			var numberOfExecutionsToRunThisFrame = Mathf.FloorToInt( _totalExecutionCounter );

			
			//  handle our local execution counter until it is greater than the number we need to execute
			while( _executionCounter < numberOfExecutionsToRunThisFrame )
			{
				// Each call is guarded so a throwing function is logged while the rest still run
				// and the counter still advances.
				try
				{
					var functionIndex = 0;
					if( count > 0 )
						functionIndex = _executionCounter % count;
					
					var temp = functions[functionIndex];
					temp.function( temp.timeDeltaSinceLastUpdate );
					// Only reached after a successful call, so a function that throws keeps its
					// gathered time.
					temp.timeDeltaSinceLastUpdate = 0f;
				}
				catch( Exception e )
				{
					DebugUtils.LogError( e );
				}

				_executionCounter++;
			}

			
			// reset both counters once the executionCounter gets beyond the number of functions that we have to run
			if( _executionCounter >= functions.Count )
			{
				_executionCounter = 0;
				_totalExecutionCounter = 0;
			}
		}
	}


	/// <summary>
	/// keeps a collection of type-bucketed SteppedDetails sorted by the steps in between updates
	/// </summary>
	class SteppedCollection
	{
		/// <summary>
		/// Keys are exact float values, so 2 and 2.0001 make separate buckets.
		/// </summary>
		Dictionary<float,SteppedDetails> _collection = new Dictionary<float, SteppedDetails>();
		
		
		public void Add( Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime = false )
		{
			// A zero here would make the per-frame rate infinite. It returns before removal, so
			// any earlier registration of the function stays.
			if( framesBetweenUpdates == 0 )
			{
				DebugUtils.LogError( "framesBetweenUpdates was zero!" );
				return;
			}

			SteppedDetails details = null;
			
			// ensure that we don't have a duplicate
			RemoveFunction( function );
			
			if( !_collection.ContainsKey( framesBetweenUpdates ) )
			{
				details = new SteppedDetails();
				details.framesBetweenUpdates = framesBetweenUpdates;
				details.type = type;
				_collection.Add( framesBetweenUpdates, details );
			}
			
			details = _collection[framesBetweenUpdates];
			details.AddFunction( function, useGameTime );
		}


		public void RemoveFunction( SteppedUpdateFunction function )
		{
			foreach( var kvp in _collection )
				kvp.Value.RemoveFunction( function );
		}


		public void ExecuteSteppedUpdate()
		{
			foreach( var kvp in _collection )
				kvp.Value.ExecuteSteppedUpdate();
		}

	}

}
