/*
 * Runs registered per-type update functions at reduced rates from Unity's Update and LateUpdate.
 * Each loop keeps two parallel lists, where the type at index i owns the SteppedCollection at
 * index i. Registering finds or creates the type's collection and adds the function with its frame
 * spacing; unregistering removes it from that type's collections in both loops.
 */
using UnityEngine;
using System.Collections.Generic;

public class SteppedUpdateManager : SingletonBehaviour<SteppedUpdateManager>
{
	/// <summary>
	/// Entries are only ever appended, so the two lists stay index-aligned.
	/// </summary>
	List<System.Type> _registeredCollectionsTypes = new List<System.Type>();
	List<Stepped.SteppedCollection> _registeredCollections = new List<Stepped.SteppedCollection>();

	List<System.Type> _registeredLateCollectionsTypes = new List<System.Type>();
	List<Stepped.SteppedCollection> _registeredLateCollections = new List<Stepped.SteppedCollection>();

	#region Public

	/// <summary>
	/// registers a function to be called at a certain number of frames. if framesBetween is less than 1 it will get all updates
	/// </summary>
	public void RegisterSteppedUpdate( System.Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime = false )
	{
		RegisterSteppedFunction( type, function, framesBetweenUpdates, Stepped.UpdateType.Update, useGameTime );
	}


	public void RegisterSteppedLateUpdate( System.Type type, SteppedUpdateFunction function, float framesBetweenUpdates, bool useGameTime = false )
	{
		RegisterSteppedFunction( type, function, framesBetweenUpdates, Stepped.UpdateType.LateUpdate, useGameTime );
	}

	#endregion


	
	private void RegisterSteppedFunction( System.Type type, SteppedUpdateFunction function, float framesBetweenUpdates, Stepped.UpdateType updateType, bool useGameTime = false )
	{
		// figure out our update loop
		Stepped.SteppedCollection collection = null;
		// Any update type other than Update lands in the late lists.
		if( updateType == Stepped.UpdateType.Update )
		{
			var index = _registeredCollectionsTypes.IndexOf( type );
			if( index == -1 )
			{
				_registeredCollectionsTypes.Add( type );
				_registeredCollections.Add( new Stepped.SteppedCollection() );
				index = _registeredCollections.Count - 1;
			}
			collection = _registeredCollections[index];
		}
		else
		{
			var index = _registeredLateCollectionsTypes.IndexOf( type );
			if( index == -1 )
			{
				_registeredLateCollectionsTypes.Add( type );
				_registeredLateCollections.Add( new Stepped.SteppedCollection() );
				index = _registeredLateCollections.Count - 1;
			}
			collection = _registeredLateCollections[index];
		}
		
		// The collection first removes this function from all its spacing buckets, so
		// re-registering moves it rather than duplicating it; a spacing of zero is logged and
		// ignored.
		collection.Add( type, function, framesBetweenUpdates, useGameTime );
	}


	public void UnregisterSteppedUpdate( System.Type type, SteppedUpdateFunction function )
	{
		// Both loops are searched because the caller does not say which one the function was
		// registered in.
		var index = _registeredCollectionsTypes.IndexOf( type );
		if( index != -1 )
			_registeredCollections[index].RemoveFunction( function );
		
		index = _registeredLateCollectionsTypes.IndexOf( type );
		if( index != -1 )
			_registeredLateCollections[index].RemoveFunction( function );
	}


	public void Update()
	{
		// Collections run in the order their types were first registered.
		for( var i = 0; i < _registeredCollections.Count; i++ )
			_registeredCollections[i].ExecuteSteppedUpdate();
	}


	public void LateUpdate()
	{
		for( var i = 0; i < _registeredLateCollections.Count; i++ )
			_registeredLateCollections[i].ExecuteSteppedUpdate();
	}

}
