using UnityEngine;
using System.Text;
using System;
using Framework;

/// <summary>
/// A generic buffer used by the multiplayer system to store and serialize data.
/// </summary>
public class MultiplayerBuffer
{
	#region public enums

	/// <summary>
	/// One buffer either reads or writes, fixed at construction. Each Serialize overload branches
	/// on it, so the same code path both packs and unpacks a value.
	/// </summary>
	public enum SerializeMode { Reading, Writing }

	#endregion

	#region private properties

	private Framework.BitBuffer _buffer;

	private int _dataLength;

	#endregion

	#region public properties

	/// <summary>
	/// Returns the mode which tells if the given buffer was initialized to read/write to the buffer.
	/// </summary>
	public SerializeMode mode { get; private set; }

	/// <summary>
	/// The underlying data of the buffer.
	/// </summary>
	public byte[] data { get { return _buffer.ToArray(); } set { _buffer = new Framework.BitBuffer(value); _dataLength = value != null ? value.Length : 0; } }
	public bool isReading { get { return mode == SerializeMode.Reading; } }
	public bool isWriting { get { return mode == SerializeMode.Writing; } }
	
#endregion

	#region constructors

	/// <summary>
	/// Creates a new multiplayer buffer initialized with the write mode to be filled by the SyncComponent.
	/// </summary>
	public MultiplayerBuffer ()
	{
		mode = SerializeMode.Writing;
		_buffer = new Framework.BitBuffer();
	}
	
	/// <summary>
	/// Creates a new multiplayer buffer from existing data using the SerializeMode.Reading.
	/// </summary>
	public MultiplayerBuffer (byte[] data)
	{
		// Initialize the buffer with an existing packet
		mode = SerializeMode.Reading;
		_buffer = new Framework.BitBuffer(data);
		_dataLength = data != null ? data.Length : 0;
	}
	
#endregion
	
	#region public methods
	
	/// <summary>
	/// Rejects negative or oversized length prefixes before any read, against the whole packet size
	/// rather than the bytes left.
	/// </summary>
	private void CheckReadLength (int byteLength)
	{
		if (byteLength < 0 || byteLength > _dataLength)
		{
			throw new FormatException("Serialized length " + byteLength + " is outside the packet size of " + _dataLength + " bytes.");
		}
	}
	
	/// <summary>
	/// Clears the buffer.
	/// </summary>
	public void Clear ()
	{
		_buffer.Clear();
	}
	
	/// <summary>
	/// Serializes the specified buffer.
	/// </summary>
	public void Serialize (ref MultiplayerBuffer buffer)
	{
		// Nested buffers are written as a 32-bit byte count followed by the raw bytes.
		if (isWriting == true)
		{
			// Send the size of the buffer and then the buffer
			byte[] packet = buffer.data;
			int packetSize = packet.Length;
			
			Serialize(ref packetSize);
			_buffer.Write(packet);
		}
		else
		{
			// Receive the size of the buffer and then read enough bits for the packet
			int packetSize = 0;
			
			Serialize(ref packetSize);
			CheckReadLength(packetSize);
			// The count is in bytes. The bit buffer reads bits, so it is multiplied by 8.
			buffer = new MultiplayerBuffer(_buffer.Read(packetSize * 8));
		}
	}

	/// <summary>
	/// Serializes the specified boolean.
	/// </summary>
	public void Serialize (ref bool val)
	{
		if (isWriting == true)
		{
			_buffer.Write(val);
		}
		else
		{
			val = _buffer.Read();
		}
	}

	/// <summary>
	/// Serializes the specified character.
	/// </summary>
	public void Serialize (ref char val)
	{
		if (isWriting == true)
		{
			// Uses native byte order from BitConverter, so both ends must share endianness.
			_buffer.Write(BitConverter.GetBytes(val), 16);
		}
		else
		{
			val = BitConverter.ToChar(_buffer.Read(16, 2), 0);
		}
	}

	/// <summary>
	/// Serializes the specified byte.
	/// </summary>
	public void Serialize (ref byte val)
	{
		if (isWriting == true)
		{
			_buffer.Write(val, 8);
		}
		else
		{
			val = _buffer.Read(8, 1)[0];
		}
	}

	/// <summary>
	/// Serializes the specified short.
	/// </summary>
	public void Serialize (ref short val)
	{
		if (isWriting == true)
		{
			_buffer.Write(BitConverter.GetBytes(val), 16);
		}
		else
		{
			val = BitConverter.ToInt16(_buffer.Read(16, 2), 0);
		}
	}
	
	/// <summary>
	/// Serializes the specified integer.
	/// </summary>
	public void Serialize(ref int val)
	{
		if (isWriting == true)
		{
			_buffer.Write(BitConverter.GetBytes(val), 32);
		}
		else
		{
			val = BitConverter.ToInt32(_buffer.Read(32, 4), 0);
		}
	}
	
	/// <summary>
	/// Serializes the specified float.
	/// </summary>
	public void Serialize (ref float val)
	{
		if (isWriting == true)
		{
			_buffer.Write(BitConverter.GetBytes(val), 32);
		}
		else
		{
			val = BitConverter.ToSingle(_buffer.Read(32, 4), 0);
		}
	}
	
	/// <summary>
	/// Serializes the specified quaternion.
	/// </summary>
	public void Serialize (ref Quaternion val)
	{
		if (isWriting == true)
		{
			StructSerializer.ToBuffer(val, _buffer);
		}
		else
		{
			StructSerializer.ToStruct(_buffer, out val);
		}
	}
	
	/// <summary>
	/// Serializes the specified vector3.
	/// </summary>
	public void Serialize (ref Vector3 val)
	{
		if (isWriting == true)
		{
			StructSerializer.ToBuffer(val, _buffer);
		}
		else
		{
			StructSerializer.ToStruct(_buffer, out val);
		}
	}
	
	/// <summary>
	/// Serializes the specified multiplayer player.
	/// </summary>
	public void Serialize (ref MultiplayerPlayer val)
	{
		// A player travels as its index only. On read it resolves to null if the receiver has no
		// player with that index. A null player is written as -1.
		if (isWriting == true)
		{
			int playerIndex = -1;
			if (val == null)
			{
				DebugUtils.LogError("Cannot serialize write a null player!");
			}
			else
			{
				playerIndex = val.playerIndex;
			}
			
			Serialize(ref playerIndex);
		}
		else
		{
			int playerIndex = -1;
			Serialize(ref playerIndex);
			
			val = Multiplayer.GetPlayerFromIndex(playerIndex);
			if (val == null)
			{
				DebugUtils.LogError("Serialize read a null player!");
			}
		}
	}
	
	/// <summary>
	/// Serializes the specified string.
	/// </summary>
	public void Serialize (ref string val)
	{
		if (isWriting == true)
		{
			// Length is the UTF-8 byte count, not the char count. For example, "é" writes 2.
			// Writing a null string throws.
			byte[] stringData = Encoding.UTF8.GetBytes(val);
			int stringByteLength = stringData.Length;
			Serialize(ref stringByteLength);
			
			_buffer.Write(stringData);
		}
		else
		{
			int stringByteLength = 0;
			Serialize(ref stringByteLength);
			CheckReadLength(stringByteLength);

			byte[] stringData = _buffer.Read(stringByteLength * 8, stringByteLength);
			val = Encoding.UTF8.GetString(stringData);
		}
	}
	
#endregion
}
