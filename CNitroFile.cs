using System;
using System.Text;

/// <summary>
/// One file of the ROM, by its ID, with little-endian reads.
/// </summary>
public class CNitroFile
{
	public byte[] m_Data;

	public CNitroFile (CNitroROM rom, ushort id)
	{
		m_Data = rom.ExtractFile (id);
	}

	/// <summary>
	/// For a derived file that loads m_Data itself (CNitroOverlay).
	/// </summary>
	protected CNitroFile ()
	{
	}

	public byte Read8 (uint offset)
	{
		return m_Data[offset];
	}

	public ushort Read16 (uint offset)
	{
		return BitConverter.ToUInt16 (m_Data, (int) offset);
	}

	public uint Read32 (uint offset)
	{
		return BitConverter.ToUInt32 (m_Data, (int) offset);
	}

	/// <summary>
	/// The zero-terminated ASCII string at offset.
	/// </summary>
	public string ReadString (uint offset)
	{
		int end = Array.IndexOf (m_Data, (byte) 0, (int) offset);
		return Encoding.ASCII.GetString (m_Data, (int) offset, (end < 0 ? m_Data.Length : end) - (int) offset);
	}
}
