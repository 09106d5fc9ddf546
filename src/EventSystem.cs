/*
 * Keeps a static registry of reflection-based subscriptions, each pairing a target object with a
 * MethodInfo, indexed by string event name, by enum event name, and by the GameObject of any
 * subscriber deriving from Component. Subscribe stores one entry under the name and, for
 * components, an identical copy under the GameObject. Trigger and Raise look up the name and
 * invoke each entry in list order, while TriggerOnGameObject scans one GameObject's entries for a
 * matching name. Unsubscribing removes entries by target object from the name list and drops their
 * GameObject copies, keeping both dictionaries in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public static class EventSystem
{
	/// <summary>
	/// One subscription. The constructors set exactly one of eventNameString or eventNameEnum, and
	/// gameObject stays null unless Subscribe fills it for a Component target. As a struct it is
	/// copied into each list, and Contains and Equals use the default field-by-field comparison.
	/// </summary>
	public struct EventInfo
	{
		public string eventNameString;
		public System.Enum eventNameEnum;

		public GameObject gameObject;
		public object objectInfo; // parent object this is happening on
		public MethodInfo methodInfo; // method being invoked (gameobject based)
                
    	public EventInfo (string eventNameString, object objectInfo, MethodInfo methodInfo)
		{
			this.objectInfo = objectInfo;
			this.methodInfo = methodInfo;
			this.eventNameString = eventNameString;
			this.eventNameEnum = null;
			this.gameObject = null;
		}

		public EventInfo (System.Enum eventNameEnum, object objectInfo, MethodInfo methodInfo)
		{
			this.objectInfo = objectInfo;
			this.methodInfo = methodInfo;
			this.eventNameString = null;
			this.eventNameEnum = eventNameEnum;
			this.gameObject = null;
		}

		/// <summary>
		/// Trigger and Raise are aliases that forward straight to Invoke.
		/// </summary>
		public void Trigger (params object[] arguments)
		{
			this.Invoke(arguments);
		}

		public void Raise (params object[] arguments)
		{
			this.Invoke(arguments);
		}

		/// <summary>
		/// Calls methodInfo on objectInfo with the arguments as given. On a parameter count or type
		/// mismatch it logs the expected signature beside the supplied argument types and then
		/// rethrows, so the caller still receives the original exception.
		/// </summary>
		public void Invoke (params object[] arguments)
		{
            try
            {
                methodInfo.Invoke(objectInfo, arguments);
            }
            catch (System.Reflection.TargetParameterCountException)
            {
                // Example: OnJump(float f) subscribed to "Jump" and triggered with (1f, 2f) logs
                // "Jump - Error Triggering Event (Parameter Count Mismatch) - OnJump(System.Single
                // f) - Supplied Arguments: System.Single System.Single ".
                string error = (this.eventNameString == null ? this.eventNameEnum.ToString() : this.eventNameString) + " - Error Triggering Event (Parameter Count Mismatch) - " + methodInfo.Name + "(";
                ParameterInfo[] parameterInfos = this.methodInfo.GetParameters();
                for (int x=0; x<parameterInfos.Length; x++)
                {
                    error += parameterInfos[x].ParameterType + " " + parameterInfos[x].Name + (x < parameterInfos.Length - 1 ? ", " : ") ");
                }
                error += "- Supplied Arguments: ";
                for (int x = 0; x < arguments.Length; x++)
                {
                    error += arguments[x].GetType() + " ";
                }
                DebugUtils.LogError(error);
                // A bare throw keeps the original stack trace; the log entry only adds the
                // signature details.
                throw;
            }
            catch (System.ArgumentException)
            {
                // Reflection raises ArgumentException when a supplied argument cannot be converted
                // to its parameter type, for example a string passed to a float parameter. The
                // message is built the same way as for a count mismatch.
                string error = (this.eventNameString == null ? this.eventNameEnum.ToString() : this.eventNameString) + " - Error Triggering Event (Parameter Type Mismatch) - " + methodInfo.Name + "(";
                ParameterInfo[] parameterInfos = this.methodInfo.GetParameters();
                for (int x = 0; x < parameterInfos.Length; x++)
                {
                    error += parameterInfos[x].ParameterType + " " + parameterInfos[x].Name + (x < parameterInfos.Length-1 ? ", " : ") ");
                }
                error += "- Supplied Arguments: ";
                for (int x = 0; x < arguments.Length; x++)
                {
                    error += arguments[x].GetType() + " ";
                }
                DebugUtils.LogError(error);
                throw;
            }
        }
	}

	/// <summary>
	/// Each list holds the subscriptions for one name in subscription order, which is also the
	/// order in which Trigger calls them.
	/// </summary>
	private static Dictionary<string, List<EventInfo>> _stringEvents = new Dictionary<string, List<EventInfo>>();
	/// <summary>
	/// Enum keys are boxed and compared with Enum.Equals, which needs both type and value to match.
	/// Two enum types with the same numeric value are therefore separate events.
	/// </summary>
	private static Dictionary<System.Enum, List<EventInfo>> _enumEvents = new Dictionary<System.Enum, List<EventInfo>>();
	/// <summary>
	/// Holds a second copy of every subscription whose target is a Component, keyed by that
	/// component's GameObject. TriggerOnGameObject reads only this dictionary.
	/// </summary>
	private static Dictionary<GameObject, List<EventInfo>> _gameObjectEvents = new Dictionary<GameObject, List<EventInfo>>();

	// Explicit delegate types for slightly nicer looking syntax
	// Avoids having to write System.Action<float> and System.Action<System.Enum>
	// So you'll write EventSystem.Subscribe("MyThing", this, OnMyThing) with OnMyThing being void OnMyThing(float f) rather
	// than System.Action<float> OnMyThing 
	public delegate void StringParameterDelegate(string s);
	public delegate void BoolParameterDelegate(bool b);
	public delegate void IntParameterDelegate(int i);
	public delegate void FloatParameterDelegate(float f);
	public delegate void EnumParameterDelegate(System.Enum e);
	public delegate void GameObjectParameterDelegate(GameObject g);
	public delegate void UnityObjectParameterDelegate(Object o);

	/// <summary>
	/// Appends eventInfo to the list under key and creates the list on first use. An entry equal in
	/// every field (name, target, method and GameObject) is not added twice, so repeating an
	/// identical Subscribe call changes nothing.
	/// </summary>
	private static void AddEvent<T>(Dictionary<T, List<EventInfo>> dictionary, T key, EventInfo eventInfo)
	{
		List<EventInfo> eventList;
		if (dictionary.TryGetValue(key, out eventList))
		{
			if (!eventList.Contains(eventInfo)) eventList.Add(eventInfo);
		}
		else
		{
			eventList = new List<EventInfo>();
			eventList.Add(eventInfo);
			dictionary.Add(key, eventList);
		}
		// Logs the number of GameObjects that have subscriptions after every add, whichever
		// dictionary was passed in.
		DebugUtils.Log("go " + _gameObjectEvents.Count);
	}

	/// <summary>
	/// Removes every entry equal to eventInfo from its GameObject's list. This relies on the stored
	/// copies being identical field for field, which Subscribe ensures by filling gameObject before
	/// storing either copy. A subscriber that is not a Component has no GameObject entry.
	/// </summary>
	private static void RemoveEventFromGameObject(EventInfo eventInfo)
	{
		List<EventInfo> eventList;
		// The object cast skips Unity's overloaded null check, so a destroyed GameObject still
		// counts as present and its entries can still be removed.
		if ((object)eventInfo.gameObject != null && _gameObjectEvents.TryGetValue(eventInfo.gameObject, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				if (eventList[i].Equals(eventInfo))
				{
					eventList.RemoveAt(i);
					// Stepping back after RemoveAt keeps the element that slid into slot i from
					// being skipped.
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Removes every subscription under key whose target is the same instance as eventObject, by
	/// reference, whatever its method. For example, an object that subscribed both OnJump and
	/// OnLand to "Jump" loses both. Each entry's GameObject copy is dropped before the entry
	/// itself.
	/// </summary>
	private static void RemoveEvent<T>(Dictionary<T, List<EventInfo>> dictionary, T key, object eventObject)
	{
		List<EventInfo> eventList;
		if (dictionary.TryGetValue(key, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				if (eventList[i].objectInfo == eventObject)
				{
					RemoveEventFromGameObject(eventList[i]);
					eventList.RemoveAt(i);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Invokes each subscription under the name in list order with the same parameters; an unknown
	/// name does nothing. Because Invoke rethrows, a mismatch in one subscriber ends the loop and
	/// later subscribers are not called for that trigger.
	/// </summary>
	public static void Trigger (string eventName, params object[] parameters)
	{
		List<EventInfo> eventList;
		if (_stringEvents.TryGetValue(eventName, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				eventList[i].Invoke(parameters);
			}
		}
	}

	public static void Trigger (System.Enum eventName, params object[] parameters)
	{
		List<EventInfo> eventList;
		if (_enumEvents.TryGetValue(eventName, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				eventList[i].Invoke(parameters);
			}
		}
	}

	/// <summary>
	/// Considers only subscriptions made by components on go itself. Entries for other names are
	/// skipped, including enum-named ones whose eventNameString is null. Matches are invoked with
	/// no arguments, so their methods must take no parameters.
	/// </summary>
	public static void TriggerOnGameObject (string eventName, GameObject go)
	{
		List<EventInfo> eventList;
		if (_gameObjectEvents.TryGetValue(go, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				if (eventList[i].eventNameString == eventName)
				{
					eventList[i].Invoke();
				}
			}
		}
	}

	public static void TriggerOnGameObject (System.Enum eventName, GameObject go)
	{
		List<EventInfo> eventList;
		if (_gameObjectEvents.TryGetValue(go, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				// The null check skips string-named entries, which would otherwise call Equals on
				// null.
				if (eventList[i].eventNameEnum != null && eventList[i].eventNameEnum.Equals(eventName))
				{
					eventList[i].Invoke();
				}
			}
		}
	}

	/// <summary>
	/// Visits go and its direct children only; grandchildren are not reached because only one level
	/// of GetChild is walked.
	/// </summary>
	public static void TriggerOnGameObjectAndChildren (string eventName, GameObject go)
	{
		TriggerOnGameObject(eventName, go);
		for (int i = 0; i < go.transform.childCount; i ++)
		{
			TriggerOnGameObject(eventName, go.transform.GetChild(i).gameObject);
		}
	}

	public static void TriggerOnGameObjectAndChildren (System.Enum eventName, GameObject go)
	{
		TriggerOnGameObject(eventName, go);
		for (int i = 0; i < go.transform.childCount; i ++)
		{
			TriggerOnGameObject(eventName, go.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Component targets are recorded under their GameObject as well as under the name; any other
	/// target, such as a plain C# object, is recorded only under the name.
	/// </summary>
	public static void Subscribe (System.Enum eventName, object methodObject, MethodInfo method)
	{
		EventInfo eventInfo = new EventInfo(eventName, methodObject, method);
		if (methodObject.GetType().IsSubclassOf(typeof (Component)))
		{
			eventInfo.gameObject = ((Component) methodObject).gameObject;
			AddEvent (_gameObjectEvents, eventInfo.gameObject, eventInfo);
		}
		AddEvent (_enumEvents, eventName, eventInfo);
	}

	public static void Subscribe (string eventName, object methodObject, MethodInfo method)
	{
		EventInfo eventInfo = new EventInfo(eventName, methodObject, method);
		if (methodObject.GetType().IsSubclassOf(typeof (Component)))
		{
			eventInfo.gameObject = ((Component) methodObject).gameObject;
			AddEvent (_gameObjectEvents, eventInfo.gameObject, eventInfo);
		}
		AddEvent (_stringEvents, eventName, eventInfo);
	}
	
	/// <summary>
	/// Removes all of methodObject's subscriptions to this name, as RemoveEvent describes; its
	/// subscriptions under other names are untouched.
	/// </summary>
	public static void UnSubscribe (System.Enum eventName, object methodObject)
	{
		RemoveEvent (_enumEvents, eventName, methodObject);
	}
	
	public static void UnSubscribe (string eventName, object methodObject)
	{
		RemoveEvent (_stringEvents, eventName, methodObject);
	}

	/// <summary>
	/// Drops every subscription for the name, clearing each one's GameObject copy before removing
	/// the key. An unknown name changes nothing.
	/// </summary>
	public static void UnSubscribeAll (string eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		if (_stringEvents.TryGetValue(eventName, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				RemoveEventFromGameObject(eventList[i]);
			}
		}
		_stringEvents.Remove(eventName);
	}

	public static void UnSubscribeAll (System.Enum eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		if (_enumEvents.TryGetValue(eventName, out eventList))
		{
			for (int i = 0; i < eventList.Count; i ++)
			{
				RemoveEventFromGameObject(eventList[i]);
			}
		}
		_enumEvents.Remove(eventName);
	}

	/// <summary>
	/// Returns the target of each subscription in order, so an object subscribed with two methods
	/// appears twice. An unknown name yields an empty array.
	/// </summary>
	public static object[] GetSubscribers (string eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		if (_stringEvents.TryGetValue(eventName, out eventList))
		{
			List<object> subscribersList = new List<object>();
			for (int i = 0; i < eventList.Count; i ++)
			{
				subscribersList.Add(eventList[i].objectInfo);
			}
			return subscribersList.ToArray();
		}
		else {
			return new object[0];
		}
	}

	public static object[] GetSubscribers (System.Enum eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		if (_enumEvents.TryGetValue(eventName, out eventList))
		{
			List<object> subscribersList = new List<object>();
			for (int i = 0; i < eventList.Count; i ++)
			{
				subscribersList.Add(eventList[i].objectInfo);
			}
			return subscribersList.ToArray();
		}
		else 
		{
			return new object[0];
		}
	}

	/// <summary>
	/// TryGetValue sets eventList to null on a miss, and the null check turns that into an empty
	/// array. The array holds copies of the structs, so changing them leaves the registry as it is.
	/// </summary>
	public static EventInfo[] GetSubscriptions (System.Enum eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		_enumEvents.TryGetValue(eventName, out eventList);
		return eventList != null ? eventList.ToArray() : new EventInfo[0];
	}

	public static EventInfo[] GetSubscriptions (string eventName)
	{
		List<EventInfo> eventList = new List<EventInfo>();
		_stringEvents.TryGetValue(eventName, out eventList);
		return eventList != null ? eventList.ToArray() : new EventInfo[0];
	}

	public static void Raise (System.Enum eventName, params object[] parameters)
	{
		Trigger(eventName, parameters);
	}

	public static void Raise (string eventName, params object[] parameters)
	{
		Trigger(eventName, parameters);
	}

	// Convenience overloads for subscribing with a delegate or a method name

	public static void Subscribe(string eventName, object thisObject, System.Action method)
	{
		// Only the delegate's MethodInfo is kept. The call later goes to thisObject, not to the
		// delegate's own target.
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, string method)
	{
		// Looks the method up by name among thisObject's public and non-public instance methods.
		// An overloaded name makes GetMethod throw AmbiguousMatchException.
		Subscribe (eventName, thisObject, thisObject.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));
	}

	/// <summary>
	/// Each typed overload only fixes the handler's signature at compile time; all of them register
	/// method.Method exactly as the Action overload does.
	/// </summary>
	public static void Subscribe(string eventName, object thisObject, EventSystem.StringParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.BoolParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.IntParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.FloatParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.EnumParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.GameObjectParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(string eventName, object thisObject, EventSystem.UnityObjectParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, System.Action method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, string method)
	{
		// Same name lookup as the string-event version, registered under an enum event instead.
		Subscribe (eventName, thisObject, thisObject.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.StringParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.BoolParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.IntParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.FloatParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.EnumParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.GameObjectParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

	public static void Subscribe(System.Enum eventName, object thisObject, EventSystem.UnityObjectParameterDelegate method)
	{
		Subscribe (eventName, thisObject, method.Method);
	}

}
