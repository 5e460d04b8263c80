using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Makes small DS ROM files: header, FNT, FAT, ARM9 overlay table and files.
/// </summary>
class RomBuilder
{
	List<byte[]> m_Files = new List<byte[]> ();
	SortedDictionary<string, ushort> m_Names = new SortedDictionary<string, ushort> (StringComparer.Ordinal);
	List<uint[]> m_Overlays = new List<uint[]> ();

	/// <summary>
	/// The named files of one folder must be added one after another: a folder's files have
	/// consecutive IDs.
	/// </summary>
	public ushort AddFile (byte[] data, string name = null)
	{
		m_Files.Add (data);
		if (name != null)
			m_Names[name] = (ushort) (m_Files.Count - 1);
		return (ushort) (m_Files.Count - 1);
	}

	/// <summary>
	/// An overlay, stored compressed with a plain first part of 4 bytes when compress is set.
	/// </summary>
	public void AddOverlay (uint id, uint ramaddr, byte[] data, bool compress = false)
	{
		ushort file = AddFile (compress ? Compress (data) : data);
		m_Overlays.Add (new uint[] { id, ramaddr, (uint) data.Length, 0, 0, 0, file, compress ? 0x01000000u | (uint) m_Files[file].Length : 0 });
	}

	/// <summary>
	/// The DS backward LZ format, greedy: from the end down, a reference where 3 or more bytes
	/// repeat within reach, else a plain byte.
	/// </summary>
	public static byte[] Compress (byte[] raw)
	{
		const int plain = 4;
		var stream = new List<byte> ();
		int flagpos = 0, bit = 8;
		for (int dst = raw.Length; dst > plain; )
		{
			if (bit == 8)
			{
				flagpos = stream.Count;
				stream.Add (0);
				bit = 0;
			}
			int bestlen = 0, bestdist = 0;
			for (int dist = 3; dist <= 0x1002 && dst - 1 + dist < raw.Length; dist++)
			{
				int len = 0;
				while (len < 18 && dst - 1 - len >= plain && raw[dst - 1 - len] == raw[dst - 1 - len + dist])
					len++;
				if (len > bestlen)
				{
					bestlen = len;
					bestdist = dist;
				}
			}
			if (bestlen >= 3)
			{
				int pair = (bestlen - 3) << 12 | (bestdist - 3);
				stream.Add ((byte) (pair >> 8));
				stream.Add ((byte) pair);
				stream[flagpos] |= (byte) (0x80 >> bit);
				dst -= bestlen;
			}
			else
				stream.Add (raw[--dst]);
			bit++;
		}
		stream.Reverse ();
		var output = raw.Take (plain).Concat (stream).ToList ();
		int enclen = stream.Count + 8;
		output.AddRange (BitConverter.GetBytes ((uint) (enclen | 8 << 24)));
		output.AddRange (BitConverter.GetBytes ((uint) (raw.Length - output.Count - 4)));
		return output.ToArray ();
	}

	public string Save (string path)
	{
		// FNT: the root and one directory a path level; files get the IDs after the overlays'.
		var dirs = new List<string> { "" };
		foreach (string name in m_Names.Keys)
			for (int i = name.IndexOf ('/'); i >= 0; i = name.IndexOf ('/', i + 1))
				if (!dirs.Contains (name.Substring (0, i)))
					dirs.Add (name.Substring (0, i));
		var sub = new List<byte> ();
		var main = new byte[dirs.Count * 8];
		for (int d = 0; d < dirs.Count; d++)
		{
			string prefix = dirs[d] == "" ? "" : dirs[d] + "/";
			var files = m_Names.Where (n => n.Key.StartsWith (prefix) && n.Key.IndexOf ('/', prefix.Length) < 0).OrderBy (n => n.Value).ToList ();
			BitConverter.GetBytes ((uint) (main.Length + sub.Count)).CopyTo (main, d * 8);
			BitConverter.GetBytes ((ushort) (files.Count > 0 ? files[0].Value : 0)).CopyTo (main, d * 8 + 4);
			foreach (var f in files)
				Name (sub, f.Key.Substring (prefix.Length), 0);
			for (int c = 1; c < dirs.Count; c++)
				if (dirs[c].StartsWith (prefix) && dirs[c].IndexOf ('/', prefix.Length) < 0)
				{
					Name (sub, dirs[c].Substring (prefix.Length), 0x80);
					sub.AddRange (BitConverter.GetBytes ((ushort) (0xF000 + c)));
				}
			sub.Add (0);
		}
		byte[] fnt = main.Concat (sub).ToArray ();

		var rom = new MemoryStream ();
		var w = new BinaryWriter (rom);
		uint fntoffs = 0x200, fatoffs = Align (fntoffs + (uint) fnt.Length), ovtoffs = Align (fatoffs + (uint) m_Files.Count * 8);
		uint dataoffs = Align (ovtoffs + (uint) m_Overlays.Count * 32);
		rom.Position = 0x40;
		foreach (uint v in new uint[] { fntoffs, (uint) fnt.Length, fatoffs, (uint) m_Files.Count * 8, ovtoffs, (uint) m_Overlays.Count * 32 })
			w.Write (v);
		rom.Position = fntoffs;
		w.Write (fnt);
		rom.Position = ovtoffs;
		foreach (uint[] e in m_Overlays)
			foreach (uint v in e)
				w.Write (v);
		for (int i = 0; i < m_Files.Count; i++)
		{
			rom.Position = fatoffs + i * 8;
			w.Write (dataoffs);
			w.Write (dataoffs + (uint) m_Files[i].Length);
			rom.Position = dataoffs;
			w.Write (m_Files[i]);
			dataoffs = Align (dataoffs + (uint) m_Files[i].Length);
		}
		File.WriteAllBytes (path, rom.ToArray ());
		return path;
	}

	static void Name (List<byte> sub, string name, int flag)
	{
		sub.Add ((byte) (name.Length | flag));
		sub.AddRange (Encoding.ASCII.GetBytes (name));
	}

	static uint Align (uint offs)
	{
		return (offs + 3) & ~3u;
	}
}
