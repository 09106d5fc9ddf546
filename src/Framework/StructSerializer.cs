using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Framework
{
	/// <summary>
	/// Packs plain value structs such as Vector3 and Quaternion into a BitBuffer as their raw
	/// bytes, and reads them back.
	/// </summary>
	public static class StructSerializer
	{
		public static void ToBuffer<T>(T value, BitBuffer buffer) where T : struct
		{
			buffer.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)).ToArray());
		}

		public static void ToStruct<T>(BitBuffer buffer, out T value) where T : struct
		{
			int size = Unsafe.SizeOf<T>();
			value = MemoryMarshal.Read<T>(buffer.Read(size * 8, size));
		}
	}
}
