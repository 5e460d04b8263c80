using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Makes model files (.bmd) in the layout that CBMD reads. Each Add returns the entry's ID.
/// </summary>
class BmdWriter
{
	uint m_ScaleShift;
	// Bones, display lists, textures, palettes, materials. A field is a uint or ushort, an int
	// (that many zero bytes), or a string or byte[] stored after the tables and given by offset.
	List<object[]>[] m_Tables = { new List<object[]> (), new List<object[]> (), new List<object[]> (), new List<object[]> (), new List<object[]> () };
	static readonly int[] m_Sizes = { 0x40, 0x10, 0x14, 0x10, 0x30 };

	public BmdWriter (uint scaleShift)
	{
		m_ScaleShift = scaleShift;
	}

	int Add (int table, params object[] fields)
	{
		m_Tables[table].Add (fields);
		return m_Tables[table].Count - 1;
	}

	/// <summary>
	/// format: the DS texture format 1-7; data as the DS stores it (4x4-compressed: the texel
	/// blocks, then the palette-index words).
	/// </summary>
	public int AddTexture (string name, int width, int height, int format, bool color0Transparent, params byte[] data)
	{
		return Add (2, name, data, (uint) data.Length, (ushort) width, (ushort) height, (uint) (format << 26 | (color0Transparent ? 1 << 29 : 0)));
	}

	public int AddPalette (string name, params ushort[] colors)
	{
		byte[] data = new byte[colors.Length * 2];
		Buffer.BlockCopy (colors, 0, data, 0, data.Length);
		return Add (3, name, data, (uint) data.Length);
	}

	/// <summary>
	/// texture, palette: -1 for none; texParams: TEXIMAGE_PARAM repeat/flip bits; alpha 0-31;
	/// diffuse RGB555.
	/// </summary>
	public int AddMaterial (string name, int texture, int palette, uint texParams, int alpha, ushort diffuse)
	{
		return Add (4, name, (uint) texture, (uint) palette, 16, texParams, (uint) alpha << 16, (uint) diffuse);
	}

	/// <summary>
	/// The packed command stream: command words, each followed by its commands' parameters.
	/// </summary>
	public int AddDisplayList (params uint[] words)
	{
		byte[] data = new byte[words.Length * 4];
		Buffer.BlockCopy (words, 0, data, 0, data.Length);
		return Add (1, 1u, new byte[4], (uint) data.Length, data);
	}

	/// <summary>
	/// pairs: material ID, display list ID, material ID, display list ID...
	/// </summary>
	public int AddBone (uint id, string name, params int[] pairs)
	{
		byte[] mats = new byte[pairs.Length / 2], dls = new byte[pairs.Length / 2];
		for (int i = 0; i < mats.Length; i++)
		{
			mats[i] = (byte) pairs[2 * i];
			dls[i] = (byte) pairs[2 * i + 1];
		}
		return Add (0, id, name, 0x28, (uint) mats.Length, mats, dls);
	}

	public byte[] ToArray ()
	{
		var file = new MemoryStream ();
		var w = new BinaryWriter (file);
		var tail = new MemoryStream ();
		uint pos = 0x2C;
		w.Write (m_ScaleShift);
		for (int t = 0; t < 5; t++)
		{
			w.Write ((uint) m_Tables[t].Count);
			w.Write (pos);
			pos += (uint) (m_Tables[t].Count * m_Sizes[t]);
		}
		Func<byte[], uint> put = data => {
			while (tail.Length % 4 != 0)
				tail.WriteByte (0);
			uint at = pos + (uint) tail.Length;
			tail.Write (data, 0, data.Length);
			return at;
		};
		for (int t = 0; t < 5; t++)
			foreach (object[] entry in m_Tables[t])
			{
				long start = file.Position;
				foreach (object f in entry)
				{
					if (f is uint) w.Write ((uint) f);
					else if (f is ushort) w.Write ((ushort) f);
					else if (f is int) w.Write (new byte[(int) f]);
					else if (f is string) w.Write (put (Encoding.ASCII.GetBytes ((string) f + "\0")));
					else w.Write (put ((byte[]) f));
				}
				w.Write (new byte[start + m_Sizes[t] - file.Position]);
			}
		w.Write (tail.ToArray ());
		return file.ToArray ();
	}
}
