using System;
using System.IO;
using System.Text;

/// <summary>
/// A DS ROM file: its file name table (FNT), file allocation table (FAT) and ARM9 overlay table,
/// whose offsets and sizes the header holds at 0x40-0x57. Reads open the file for each call, so
/// the tables are read as one block; a save runs between BeginRW and EndRW, which hold the file
/// open for writing.
/// </summary>
public class CNitroROM
{
	private string m_Path;
	private FileStream m_RW;
	private uint m_FNTOffset, m_FNTSize, m_FATOffset, m_OverlayTableOffset, m_OverlayTableSize;
	private string[] m_ObjectNames;

	public CNitroROM (string path)
	{
		m_Path = path;
		m_FNTOffset = Read32 (0x40);
		m_FNTSize = Read32 (0x44);
		m_FATOffset = Read32 (0x48);
		m_OverlayTableOffset = Read32 (0x50);
		m_OverlayTableSize = Read32 (0x54);
	}

	public void BeginRW ()
	{
		m_RW = new FileStream (m_Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
	}

	public void EndRW ()
	{
		m_RW.Close ();
		m_RW = null;
	}

	public byte[] ReadBlock (uint offset, int length)
	{
		byte[] data = new byte[length];
		Stream s = m_RW ?? new FileStream (m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		try
		{
			s.Position = offset;
			int done = 0, n;
			while (done < length && (n = s.Read (data, done, length - done)) > 0)
				done += n;
		}
		finally
		{
			if (s != m_RW)
				s.Close ();
		}
		return data;
	}

	public uint Read32 (uint offset)
	{
		return BitConverter.ToUInt32 (ReadBlock (offset, 4), 0);
	}

	public void WriteBlock (uint offset, byte[] data)
	{
		m_RW.Position = offset;
		m_RW.Write (data, 0, data.Length);
	}

	public void Write32 (uint offset, uint value)
	{
		WriteBlock (offset, BitConverter.GetBytes (value));
	}

	/// <summary>
	/// A file's bytes, from its FAT entry (start and end offsets).
	/// </summary>
	public byte[] ExtractFile (ushort id)
	{
		uint start = Read32 (m_FATOffset + id*8u);
		return ReadBlock (start, (int) (Read32 (m_FATOffset + id*8u + 4) - start));
	}

	/// <summary>
	/// Writes a file back: in its place when it fits there, else at the end of the ROM file. Its
	/// FAT entry follows it.
	/// </summary>
	public void ReinsertFile (ushort id, byte[] data)
	{
		uint start = Read32 (m_FATOffset + id*8u);
		if (data.Length > Read32 (m_FATOffset + id*8u + 4) - start)
			start = (uint) (m_RW.Length + 3) & ~3u;
		WriteBlock (start, data);
		Write32 (m_FATOffset + id*8u, start);
		Write32 (m_FATOffset + id*8u + 4, start + (uint) data.Length);
	}

	/// <summary>
	/// Offset in the ROM file of the 32-byte overlay table entry whose overlay ID is id.
	/// </summary>
	public uint GetOverlayEntryOffset (uint id)
	{
		byte[] table = ReadBlock (m_OverlayTableOffset, (int) m_OverlayTableSize);
		for (int offs = 0; offs + 32 <= table.Length; offs += 32)
		{
			if (BitConverter.ToUInt32 (table, offs) == id)
				return m_OverlayTableOffset + (uint) offs;
		}
		throw new Exception (String.Format ("Overlay {0} is not in the ROM.", id));
	}

	/// <summary>
	/// Walks the FNT for a path such as "data/vrbox/vr03.bmd". Each directory's entry in the main
	/// table (8 bytes, directory 0xF000 + n at n*8) gives its sub-table and its first file ID; a
	/// sub-table entry is a length byte (0 ends it, bit 7 marks a directory), the name, and for a
	/// directory its ID.
	/// </summary>
	public ushort GetFileIDFromName (string name)
	{
		byte[] fnt = ReadBlock (m_FNTOffset, (int) m_FNTSize);
		string[] parts = name.Split ('/');
		int dir = 0;
		for (int i = 0; i < parts.Length; i++)
		{
			int offs = (int) BitConverter.ToUInt32 (fnt, dir*8);
			ushort fileid = BitConverter.ToUInt16 (fnt, dir*8 + 4);
			bool found = false;
			for (byte len = fnt[offs]; len != 0 && !found; len = fnt[offs])
			{
				string entry = Encoding.ASCII.GetString (fnt, offs + 1, len & 0x7F);
				offs += 1 + (len & 0x7F);
				bool isdir = (len & 0x80) != 0;
				found = entry == parts[i] && isdir == (i < parts.Length - 1);
				if (isdir)
				{
					if (found)
						dir = BitConverter.ToUInt16 (fnt, offs) & 0xFFF;
					offs += 2;
				}
				else if (found)
					return fileid;
				else
					fileid++;
			}
			if (!found)
				break;
		}
		throw new FileNotFoundException ("'" + name + "' is not in the ROM.", name);
	}

	/// <summary>
	/// The ROM holds no object names: they come from objectnames.txt beside the program, one
	/// "id name" a line (id in decimal). An id without a line has an empty name.
	/// </summary>
	public string GetObjectName (int id)
	{
		if (m_ObjectNames == null)
		{
			m_ObjectNames = new string[512];
			string file = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "objectnames.txt");
			foreach (string line in File.ReadAllLines (file))
			{
				string[] parts = line.Split (new char[] { ' ' }, 2);
				int n;
				if (parts.Length == 2 && int.TryParse (parts[0], out n) && n >= 0 && n < 512)
					m_ObjectNames[n] = parts[1].Trim ();
			}
		}
		return m_ObjectNames[id] ?? "";
	}

	/// <summary>
	/// Addresses of the entries of other tables that point into a level's overlay and must follow
	/// an insertion there. This ROM model knows no such table outside the level header, which
	/// AddObject fixes itself, so none are returned.
	/// </summary>
	public uint[] FixTables (int levelid, uint bufaddr, int delta)
	{
		return new uint[0];
	}
}
