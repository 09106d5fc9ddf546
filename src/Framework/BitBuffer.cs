using System;
using System.Collections.Generic;

namespace Framework
{
	/// <summary>
	/// Bits packed one after another, lowest bit of each byte first: writes append at the end,
	/// reads take from the front. Reading past the last written bit throws.
	/// </summary>
	public class BitBuffer
	{
		private readonly List<byte> _bytes = new List<byte>();
		private int _writeBit;
		private int _readBit;

		public BitBuffer()
		{
		}

		public BitBuffer(byte[] data)
		{
			if (data != null)
			{
				_bytes.AddRange(data);
				_writeBit = data.Length * 8;
			}
		}

		/// <summary>
		/// The written bits, the last byte padded with zeros.
		/// </summary>
		public byte[] ToArray()
		{
			return _bytes.ToArray();
		}

		public void Clear()
		{
			_bytes.Clear();
			_writeBit = 0;
			_readBit = 0;
		}

		public void Write(bool value)
		{
			if (_writeBit % 8 == 0)
			{
				_bytes.Add(0);
			}
			if (value)
			{
				_bytes[_writeBit / 8] |= (byte)(1 << (_writeBit % 8));
			}
			_writeBit++;
		}

		public void Write(byte value, int bits)
		{
			for (int i = 0; i < bits; i++)
			{
				Write(((value >> i) & 1) != 0);
			}
		}

		/// <summary>
		/// Writes the first bits of data.
		/// </summary>
		public void Write(byte[] data, int bits)
		{
			for (int i = 0; i < bits; i++)
			{
				Write(((data[i / 8] >> (i % 8)) & 1) != 0);
			}
		}

		public void Write(byte[] data)
		{
			Write(data, data.Length * 8);
		}

		public bool Read()
		{
			if (_readBit >= _writeBit)
			{
				throw new FormatException("Read past the end of the buffer");
			}
			bool value = ((_bytes[_readBit / 8] >> (_readBit % 8)) & 1) != 0;
			_readBit++;
			return value;
		}

		/// <summary>
		/// Reads bits into as many bytes as they fill.
		/// </summary>
		public byte[] Read(int bits)
		{
			return Read(bits, (bits + 7) / 8);
		}

		/// <summary>
		/// Reads bits into a byte array of byteCount bytes, the rest left zero.
		/// </summary>
		public byte[] Read(int bits, int byteCount)
		{
			byte[] data = new byte[byteCount];
			for (int i = 0; i < bits; i++)
			{
				if (Read())
				{
					data[i / 8] |= (byte)(1 << (i % 8));
				}
			}
			return data;
		}
	}
}
