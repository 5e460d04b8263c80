using System;

/// <summary>
/// An ARM9 overlay: its data as loaded in RAM at m_RAMAddr. Its 32-byte overlay table entry holds
/// the overlay ID (+0), RAM address (+4), RAM size (+8), BSS size (+0xC), static init start and end
/// (+0x10, +0x14), file ID (+0x18) and the compressed size with the compressed flag in bit 24 (+0x1C).
/// </summary>
public class CNitroOverlay : CNitroFile
{
	public CNitroROM m_ROM;
	public uint m_ID;
	public uint m_RAMAddr;
	private uint m_EntryOffset;
	private ushort m_FileID;

	public CNitroOverlay (CNitroROM rom, uint id)
	{
		m_ROM = rom;
		m_ID = id;
		Update ();
	}

	/// <summary>
	/// (Re)loads the overlay from the ROM, decompressed when its entry says it is compressed.
	/// </summary>
	public void Update ()
	{
		m_EntryOffset = m_ROM.GetOverlayEntryOffset (m_ID);
		m_RAMAddr = m_ROM.Read32 (m_EntryOffset + 4);
		m_FileID = (ushort) m_ROM.Read32 (m_EntryOffset + 0x18);
		m_Data = m_ROM.ExtractFile (m_FileID);
		if ((m_ROM.Read32 (m_EntryOffset + 0x1C) & 0x01000000) != 0)
			m_Data = Decompress (m_Data);
	}

	/// <summary>
	/// Writes m_Data back into the ROM uncompressed (moving it to the end of the ROM when it no
	/// longer fits its place) and updates its entry: RAM size and size, compressed flag cleared.
	/// Runs between the ROM's BeginRW and EndRW.
	/// </summary>
	public void SaveChanges ()
	{
		m_ROM.ReinsertFile (m_FileID, m_Data);
		m_ROM.Write32 (m_EntryOffset + 8, (uint) m_Data.Length);
		m_ROM.Write32 (m_EntryOffset + 0x1C, (uint) m_Data.Length & 0xFFFFFF);
	}

	/// <summary>
	/// The DS backward LZ format. The footer's last word is how much longer the data grows; the
	/// word before holds the length of the compressed part (bits 0-23, counted from the end and
	/// footer included) and the footer length (bits 24-31). The compressed part is read from its
	/// end down: a flag byte, then for each of its bits, first bit first, a plain byte (0) or a
	/// reference (1) of two bytes, high one first: length (top 4 bits) + 3 bytes, copied from the
	/// output at distance (low 12 bits) + 3 above.
	/// </summary>
	public static byte[] Decompress (byte[] data)
	{
		uint footer = BitConverter.ToUInt32 (data, data.Length - 8);
		int plainlen = data.Length - (int) (footer & 0xFFFFFF);
		int src = data.Length - (int) (footer >> 24);
		int dst = data.Length + (int) BitConverter.ToUInt32 (data, data.Length - 4);
		byte[] output = new byte[dst];
		Array.Copy (data, output, plainlen);

		while (dst > plainlen)
		{
			byte flags = data[--src];
			for (int bit = 0; bit < 8 && dst > plainlen; bit++, flags <<= 1)
			{
				if ((flags & 0x80) == 0)
				{
					output[--dst] = data[--src];
					continue;
				}
				int pair = data[--src] << 8;
				pair |= data[--src];
				int dist = (pair & 0xFFF) + 3;
				for (int len = (pair >> 12) + 3; len > 0 && dst > plainlen; len--, dst--)
					output[dst - 1] = output[dst - 1 + dist];
			}
		}
		return output;
	}

	public void Write8 (uint offset, byte value)
	{
		m_Data[offset] = value;
	}

	public void Write16 (uint offset, ushort value)
	{
		WriteBlock (offset, BitConverter.GetBytes (value));
	}

	public void Write32 (uint offset, uint value)
	{
		WriteBlock (offset, BitConverter.GetBytes (value));
	}

	public byte[] ReadBlock (uint offset, uint length)
	{
		byte[] block = new byte[length];
		Array.Copy (m_Data, offset, block, 0, length);
		return block;
	}

	/// <summary>
	/// Writes data at offset; the overlay grows when it ends past its end.
	/// </summary>
	public void WriteBlock (uint offset, byte[] data)
	{
		if (offset + data.Length > m_Data.Length)
			Array.Resize (ref m_Data, (int) offset + data.Length);
		Array.Copy (data, 0, m_Data, offset, data.Length);
	}
}
