/*
 * Ties a networked object to a numeric view ID and carries its traffic. At the network send rate,
 * Update calls PerformSerialize, which has the observed component write its state into a buffer
 * that starts with the view ID and an RPC flag, and SendPacket delivers that buffer to the other
 * players inside scopeMask. RPC looks up a method marked with the RPC attribute, writes the
 * method's index and its arguments, sends them reliably and runs the method locally when the local
 * player is targeted. OnPacketReceived reads the flag and either replays an RPC or hands the
 * buffer back to the observed component. A static dictionary maps view IDs to live views for Find.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

[ExecuteInEditMode]
[AddComponentMenu("Multiplayer/Multiplayer View")]
public class MultiplayerView : MonoBehaviour
{
	/// <summary>
	/// Used as the key in the view dictionary; change it through viewID so the dictionary stays in
	/// step.
	/// </summary>
	[SerializeField] private int _viewID = unallocatedID;

	public const int unallocatedID = -1;
	public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.Unreliable;
	public MonoBehaviour observed;
	/// <summary>
	/// One bit per player index, with the index masked to 0..31. Every outgoing send is ANDed with
	/// this mask, and Awake sets it to 0xFFFF, which covers indices 0 to 15.
	/// </summary>
	public int scopeMask { get; set; }
	public int viewID {
		get { return _viewID; }
		set {
			DebugUtils.Log("Changing View ID on ", gameObject.name, "\t from ", _viewID, " to ", value);
			// remove ourselves from the view dictionary if we currently exists
			if (viewDictionary.ContainsKey(_viewID) && viewDictionary[_viewID] == this) {
				viewDictionary.Remove(_viewID);
			}
			_viewID = value;
			// Overwrites any other view already stored under the new ID, so when two views share
			// an ID only the latest one can be reached through Find.
			viewDictionary[_viewID] = this;
		}
	}
	public bool isMine {
		// While disconnected, every view counts as locally owned; otherwise ownership is a
		// reference comparison with the local player.
		get { return (Multiplayer.connectionState == Multiplayer.ConnectionState.Disconnected || owner == Multiplayer.player); }
	}
	public MultiplayerPlayer owner { get; set; }

	private float _lastSerializeTime = 0.0f;
	private MethodInfo[] _rpcMethodCache = null;
	private int _lastScopeMaskUsed = 0;
	/// <summary>
	/// SendPacket uses the last reliable payload and the scoped mask it went to when deciding
	/// whether a new packet repeats them.
	/// </summary>
	private byte[] _lastReliablePacketSent = null;
	/// <summary>
	/// Both directions share this counter: when sending it is the next frame number to write, and
	/// when receiving it is the last frame accepted.
	/// </summary>
	private byte _currentFrame = 0;
	private bool _receivedFrameYet = false;

	private static Dictionary<int, MultiplayerView> _viewDictionary;
	/// <summary>
	/// Created lazily and static, so it spans every view in the process.
	/// </summary>
	private static Dictionary<int, MultiplayerView> viewDictionary {
		get {
			if (_viewDictionary == null) {
				_viewDictionary = new Dictionary<int, MultiplayerView>();
			}
			return _viewDictionary;
		}
	}

	/// <summary>
	/// Returns null both for an unknown ID and for an entry whose object has been destroyed
	/// (Unity's null comparison), and logs the whole table so mismatched IDs can be traced.
	/// </summary>
	public static MultiplayerView Find(int viewID) {
		if (viewDictionary.ContainsKey(viewID) && viewDictionary [viewID] != null) {
			return viewDictionary [viewID];
		} else {
			DebugUtils.Log("Contents of view dictionary:");
			foreach (int key in viewDictionary.Keys) {
				DebugUtils.Log(key + " : " + viewDictionary[key].gameObject.name);
			}
			return null;
		}
	}

	private void Awake() {
		scopeMask = 0xFFFF;
		// Every view starts owned by the host until something assigns owner.
		owner = Multiplayer.hostPlayer;
	}

	private void Start() {
		_lastSerializeTime = Time.time;
	}

	private void OnEnable() {
		// An existing entry under the same ID is kept, so when several views still hold
		// unallocatedID only the first one enabled is registered.
		if (!viewDictionary.ContainsKey(_viewID)) {
			viewDictionary.Add(_viewID, this);
		}
	}

	private void OnDisable() {
		// Removes the entry only if it points to this view, so disabling a duplicate leaves the
		// registered view in place.
		if (viewDictionary.ContainsKey(_viewID) && viewDictionary[_viewID] == this) {
			viewDictionary.Remove(_viewID);
		}
	}

	private void Update() {
		// check that our serialization timer has reached our desired send rate
		if (Time.time - _lastSerializeTime > (1.0f / Network.sendRate)) {
			// For example, with Network.sendRate at 15, a packet goes out once more than about
			// 0.067 s has passed since the last one.
			PerformSerialize();
			_lastSerializeTime = Time.time;
		}
		if (owner != null) {
			__debugCurrentOwnerPlayerIndex = owner.playerIndex;
		}
	}
	
	/// <summary>
	/// Sets one bit per player index, masking the index with 0x1f so it wraps into the 32 bits of
	/// an int. For example, indices 0 and 2 give 0b101 = 5, and index 33 lands on bit 1.
	/// </summary>
	private int CreateTargetPlayersMask(List<MultiplayerPlayer> targetPlayers) {
		int targetPlayersMask = 0;
		foreach (MultiplayerPlayer player in targetPlayers) {
			targetPlayersMask |= 1 << (player.playerIndex & 0x1f);
		}
		return targetPlayersMask;
	}

	/// <summary>
	/// Connected players other than the local one; used for state updates and RPCMode.Others.
	/// </summary>
	private int GetOtherPlayersMask() {
		int targetPlayersMask = 0;
		foreach (MultiplayerPlayer player in Multiplayer.players) {
			if (player != Multiplayer.player && player.isConnected) {
				targetPlayersMask |= 1 << (player.playerIndex & 0x1f);
			}
		}
		return targetPlayersMask;
	}

	/// <summary>
	/// Every connected player, the local one included, so an All RPC also runs locally.
	/// </summary>
	private int GetAllPlayersMask() {
		int targetPlayersMask = 0;
		foreach (MultiplayerPlayer player in Multiplayer.players) {
			if (player.isConnected) {
				targetPlayersMask |= 1 << (player.playerIndex & 0x1f);
			}
		}
		return targetPlayersMask;
	}

	/// <summary>
	/// Nothing is sent when there is no backend.
	/// </summary>
	private void SendPacket(int targetPlayerMask, MultiplayerBuffer buffer) {
		if (Multiplayer.backend != null) {
			// retrieve the raw data
			byte[] data = buffer.data;
			// if we're using reliable synchronization, check if the packet is redundant and skip it
			if (stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed) {
				// A packet counts as redundant only when it goes to the same scoped players and
				// matches the last reliable payload byte for byte. Any difference in mask, length
				// or content sends it.
				bool redundantPacket = true;
				if (_lastScopeMaskUsed != (targetPlayerMask & scopeMask)) {
					redundantPacket = false;
				}
				else if (_lastReliablePacketSent == null || _lastReliablePacketSent.Length != data.Length) {
					redundantPacket = false;
				}
				else {
					for (int i = 0; i < data.Length; ++i) {
						if (data[i] != _lastReliablePacketSent[i]) {
							redundantPacket = false;
							break;
						}
					}
				}
				
				// only send the packet if it's not redundant
				if (!redundantPacket) {
					Multiplayer.backend.Send(targetPlayerMask & scopeMask, data, true);
					// Recorded only after a send, so a skipped packet never replaces the baseline
					// for comparison.
					_lastReliablePacketSent = data;
					_lastScopeMaskUsed = (targetPlayerMask & scopeMask);
				}
			}
			// otherwise send it straight away
			else {
				Multiplayer.backend.Send(targetPlayerMask & scopeMask, data, false);
			}
		}
	}

	private void PerformSerialize() {
		// Runs only for a connected, locally owned view that has an observed component,
		// synchronization other than Off, and an owner whose state is Connected.
		if (Multiplayer.isConnected && isMine && observed != null && stateSynchronization != NetworkStateSynchronization.Off && owner.state == MultiplayerPlayer.ConnectionState.Connected) {

			// perform observed type lookup caching
			if (_cachedObserved != observed) {
				_cachedObserved = observed;
				_cachedMethodInfo = null;
				
				Type type = observed.GetType();
				MethodInfo methodInfo = type.GetMethod("OnSerializeMultiplayerView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (methodInfo != null) {
					ParameterInfo[] parameterInfo = methodInfo.GetParameters();
					if (parameterInfo.Length == 1 && parameterInfo[0].ParameterType == typeof(MultiplayerBuffer)) {
						_cachedMethodInfo = methodInfo;
					}
					else {
						return;	
					}
				}
				else {
					return;
				}
			}
			
			if (_cachedMethodInfo != null) {
				// init if need be
				if (_serializeBuffer == null) {
					// One buffer is reused across sends and cleared before each one.
					_serializeBuffer = new MultiplayerBuffer();
				}
				else {
					_serializeBuffer.Clear();
				}
				bool isRPC = false;
				// The receiver reads back this header: the view ID, the RPC flag set to false,
				// then a frame byte for ReliableDeltaCompressed, then whatever the observed
				// component writes.
				_serializeBuffer.Serialize(ref _viewID);
				_serializeBuffer.Serialize(ref isRPC);

				if (stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed) {
					_serializeBuffer.Serialize(ref _currentFrame);
					_currentFrame++;	// assume this'll overflow back to 0
				}
				
				// execute the serialize method
				_cachedMethodInfo.Invoke(observed, new object[] { _serializeBuffer });
				
				// send the packet
				SendPacket(GetOtherPlayersMask(), _serializeBuffer);
			}
		}
	}
	
	/// <summary>
	/// Collects every method with the RPC attribute across all MonoBehaviours on the given object,
	/// in component order and then reflection order, and caches the array on first use. A method's
	/// position in this array is the number sent on the wire, so sender and receiver need the same
	/// components to agree on it, and components added after the first call are not seen.
	/// </summary>
	private MethodInfo[] GetRPCMethods(GameObject observedGameObject) {
		// check if we have a cached list of RPC methods
		if (_rpcMethodCache != null) {
			return _rpcMethodCache;
		}

		// otherwise build one now
		List<MethodInfo> methodInfoList = new List<MethodInfo>();
		MonoBehaviour[] behaviours = observedGameObject.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour behaviour in behaviours) {
			// get all public or marked non-public methods
			Type type = behaviour.GetType();
			MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (MethodInfo method in methods) {
				object[] rpcAttributes = method.GetCustomAttributes(typeof(RPC), true);
				if (rpcAttributes.Length > 0) {
					methodInfoList.Add(method);
				}
			}
		}

		_rpcMethodCache = methodInfoList.ToArray();
		return _rpcMethodCache;
	}

	/// <summary>
	/// Returns the index of the first RPC method whose name matches and whose parameter types equal
	/// the arguments' runtime types exactly. An int passed for a float parameter, or a subclass
	/// instance, does not match, and a null argument also fails. On no match methodInfo is null and
	/// the returned 0 carries no meaning, so callers test methodInfo instead.
	/// </summary>
	private short GetRPCMethodInfo(string methodName, object[] arguments, out MethodInfo methodInfo) {
		MethodInfo[] rpcMethods = GetRPCMethods(observed.gameObject);
		for (short i = 0; i < rpcMethods.Length; ++i) {
			if (rpcMethods[i].Name == methodName) {
				ParameterInfo[] methodParameters = rpcMethods[i].GetParameters();
				if (arguments.Length == methodParameters.Length) {
					bool parameterMismatch = false;
					for (int j = 0; j < arguments.Length; ++j) {
						if (arguments[j] == null) {
							DebugUtils.LogError("Parameter " + j + " was null");
							parameterMismatch = true;
							break;
						}
						else if (!arguments[j].GetType().Equals(methodParameters[j].ParameterType)) {
							parameterMismatch = true;
							break;
						}
					}
					if (!parameterMismatch) {
						methodInfo = rpcMethods[i];
						return i;
					}
				}
			}
		}
		methodInfo = null;
		return 0;
	}

	public void RPC(string methodName, MultiplayerPlayer targetPlayer, params object[] arguments) {
		if (targetPlayer == null) {
			DebugUtils.LogError("Target player is null!");
			return;
		}
		// Turns a single player into a one-bit target mask; for example, index 3 gives 8.
		RPC(methodName, 1 << targetPlayer.playerIndex, arguments);
	}

	public void RPC(string methodName, RPCMode rpcMode, params object[] arguments) {
		switch (rpcMode) {
			case RPCMode.Server:
				// Server maps to the host player's bit.
				RPC(methodName, 1 << Multiplayer.hostPlayer.playerIndex, arguments);
				break;
			case RPCMode.Others:
				RPC(methodName, GetOtherPlayersMask(), arguments);
				break;
			case RPCMode.All:
				RPC(methodName, GetAllPlayersMask(), arguments);
				break;
			default:
				// An unsupported mode is logged and nothing is sent or run.
				DebugUtils.LogError("RPC mode " + rpcMode + " not supported!");
				break;
		}
	}

	/// <summary>
	/// Invokes the matching RPC method on the observed component only and sends nothing.
	/// </summary>
	private void LocalRPC(string methodName, params object[] arguments) {
		MethodInfo methodInfo;
		GetRPCMethodInfo(methodName, arguments, out methodInfo);
		if (methodInfo != null) {
			methodInfo.Invoke(observed, arguments);
		}
		else {
			Debug.LogError("RPC Error: " + methodName + " does not have RPC attribute");
		}
	}

	/// <summary>
	/// Packet layout: view ID, RPC flag set to true, a short method index, then each argument in
	/// call order. ProcessReceivedRPC reads the arguments back by the method's parameter types,
	/// which equal the argument types because the lookup demands an exact match.
	/// </summary>
	private void RPC(string methodName, int targetPlayersMask, params object[] arguments) {

		MethodInfo methodInfo;
		short methodIndex = GetRPCMethodInfo(methodName, arguments, out methodInfo);

		if (methodInfo != null) {
			MultiplayerBuffer buffer = new MultiplayerBuffer();
			bool isRPC = true;
			buffer.Serialize(ref _viewID);
			buffer.Serialize(ref isRPC);
			buffer.Serialize(ref methodIndex);

			// serialize the arguments
			foreach (object argument in arguments) {
				// Only these ten types can be sent; any other type aborts the whole call before
				// anything is sent or run locally.
				if (argument is bool) {
					bool value = (bool)argument;		buffer.Serialize(ref value);
				}
				else if (argument is char) {
					char value = (char)argument;		buffer.Serialize(ref value);
				}
				else if (argument is int) {
					int value = (int)argument;			buffer.Serialize(ref value);
				}
				else if (argument is short) {
					short value = (short)argument;		buffer.Serialize(ref value);
				}
				else if (argument is float) {
					float value = (float)argument;		buffer.Serialize(ref value);
				}
				else if (argument is Quaternion) {
					Quaternion value = (Quaternion)argument;	buffer.Serialize(ref value);
				}
				else if (argument is Vector3) {
					Vector3 value = (Vector3)argument;			buffer.Serialize(ref value);
				}
				else if (argument is MultiplayerPlayer) {
					MultiplayerPlayer value = (MultiplayerPlayer)argument;	buffer.Serialize(ref value);
				}
				else if (argument is string) {
					string value = (string)argument;		buffer.Serialize(ref value);
				}
				else if (argument is MultiplayerBuffer) {
					MultiplayerBuffer value = (MultiplayerBuffer)argument;	buffer.Serialize(ref value);
				}
				else {
					Debug.LogError("RPC Error: " + methodName + " cannot serialize type " + argument.GetType().Name);
					return;
				}
			}

			// send the packet only if it's our backend
			if (Multiplayer.backend != null) {
				// RPCs always go out reliably, whatever stateSynchronization is, and are still
				// filtered by scopeMask.
				Multiplayer.backend.Send(targetPlayersMask & scopeMask, buffer.data, true);
			}
			// if one of the target players is the local player, execute the RPC command locally
			if ((targetPlayersMask & (1 << Multiplayer.player.playerIndex)) != 0) {
				// Runs on every component of the method's declaring type on the observed object,
				// not only on observed itself.
				object[] behaviours = (observed.gameObject.GetComponents(methodInfo.DeclaringType));
				foreach (object behaviour in behaviours) {
					methodInfo.Invoke(behaviour, arguments);
				}
			}
		}
		else {
			Debug.LogError("RPC Error: " + methodName + " does not have RPC attribute");
		}
	}

	/// <summary>
	/// Reads the method index, then one value per parameter in declaration order, using the same
	/// type branches as the sender. An unsupported parameter type drops the call, and an index
	/// outside the cached array is logged and ignored.
	/// </summary>
	private void ProcessReceivedRPC(MultiplayerBuffer buffer) {

		short methodIndex = 0;
		buffer.Serialize(ref methodIndex);

		MethodInfo[] methodInfos = GetRPCMethods(observed.gameObject);
		if (methodIndex >= 0 && methodIndex < methodInfos.Length) {
			MethodInfo methodInfo = methodInfos[methodIndex];
			ParameterInfo[] parameterInfos = methodInfo.GetParameters();
			List<object> arguments = new List<object>();

			// read in the arguments
			foreach (ParameterInfo parameterInfo in parameterInfos) {
				if (parameterInfo.ParameterType == typeof(int)) {
					int argument = 0;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(bool)) {
					bool argument = false;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(char)) {
					char argument = '\0';		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(short)) {
					short argument = 0;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(float)) {
					float argument = 0.0f;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(Quaternion)) {
					Quaternion argument = Quaternion.identity;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(Vector3)) {
					Vector3 argument = Vector3.zero;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(MultiplayerPlayer)) {
					MultiplayerPlayer argument = null;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(string)) {
					string argument = null;		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else if (parameterInfo.ParameterType == typeof(MultiplayerBuffer)) {
					MultiplayerBuffer argument = new MultiplayerBuffer(new byte[0]);		buffer.Serialize(ref argument);		arguments.Add(argument);
				}
				else {
					DebugUtils.LogError("RPC Error: Parameter type " + parameterInfo.ParameterType + " unsupported");
					return;
				}
			}

			// execute the RPC command
			object[] behaviours = (observed.gameObject.GetComponents(methodInfo.DeclaringType));
			foreach (object behaviour in behaviours) {
				methodInfo.Invoke(behaviour, arguments.ToArray());
			}
		}
		else {
			DebugUtils.LogError("RPC Error: Method index " + methodIndex + " out of range");
		}
	}
	
	/// <summary>
	/// Reading starts at the RPC flag, so the view ID the sender wrote first must already have been
	/// read from the buffer before this is called.
	/// </summary>
	public void OnPacketReceived(MultiplayerBuffer buffer) {
		// check if it's an RPC first
		bool isRPC = false;
		buffer.Serialize(ref isRPC);
		if (isRPC) {
			ProcessReceivedRPC(buffer);
		}
		else {
			if (stateSynchronization == NetworkStateSynchronization.ReliableDeltaCompressed) {
				// read our packet frame
				byte frame = 0;
				buffer.Serialize(ref frame);
				// if we don't have a frame yet, just use it
				if (!_receivedFrameYet) {
					_receivedFrameYet = true;
				}
				// otherwise check if the frame was dropped or again out of order
				else {
					// The byte difference is read as signed so that it survives wrap-around. With
					// a last frame of 250 and a new frame of 2, 2 - 250 = -248, which as an sbyte
					// is +8, so the packet is accepted. With last 10 and new 5 the result is -5
					// and the packet is dropped; a repeated frame (difference 0) is dropped too.
					int frameDelta = (sbyte)(frame - _currentFrame);
					// A difference of -128, exactly half the byte range, is treated as newer.
					if (frameDelta <= 0 && frameDelta > -128) {
						DebugUtils.LogWarning("Out of order frame: " + _currentFrame + " -> " + frame + " = " + frameDelta);
						return;	// skip this packet
					}
				}
				_currentFrame = frame;
			}

			// find the matching OnSerializeMultiplayerView method and call it
			Type type = observed.GetType();
			MethodInfo methodInfo = type.GetMethod("OnSerializeMultiplayerView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (methodInfo != null) {
				ParameterInfo[] parameterInfo = methodInfo.GetParameters();
				if (parameterInfo.Length == 1 && parameterInfo[0].ParameterType == typeof(MultiplayerBuffer)) {
					methodInfo.Invoke(observed, new object[] { buffer });
				}
			}
		}
	}

	/// <summary>
	/// Sets or clears the player's bit in scopeMask. Because the mask is part of the redundancy
	/// test, the next reliable send goes out with the new mask even if its bytes are unchanged.
	/// </summary>
	public void SetScope(MultiplayerPlayer player, bool relevancy) {
		DebugUtils.Log("Scope of " + gameObject.name + " for " + player.playerIndex + " set to " + relevancy);
		if (relevancy) {
			scopeMask |= (1 << (player.playerIndex & 0x1f));
		}
		else {
			scopeMask &= ~(1 << (player.playerIndex & 0x1f));
		}
	}

	private MonoBehaviour _cachedObserved;
	private MethodInfo _cachedMethodInfo;
	private MultiplayerBuffer _serializeBuffer;
	
	/// <summary>
	/// Update copies owner.playerIndex here for inspection; the value stays -1 until an owner is
	/// seen.
	/// </summary>
	public int __debugCurrentOwnerPlayerIndex = -1;
}
