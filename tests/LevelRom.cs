using System;
using System.IO;

/// <summary>
/// A ROM with level 0 (overlay 103 at 0x02100000) in the layout that the level editor reads:
/// a simple object at (5, 5, 5), where the camera first looks, and a standard one at (4, 5, 5)
/// (all stars, layer 0), a standard object of star 1, a green textured wall at x = 0 behind them, and the
/// skies vr01 (cyan) and vr02 (magenta); the level shows vr01.
/// </summary>
static class LevelRom
{
	public const uint Ram = 0x02100000;

	static uint Vtx (double x, double y)
	{
		return (uint) (ushort) (short) (x * 4096) | (uint) (ushort) (short) (y * 4096) << 16;
	}

	// One quad: BEGIN quads, 4 x (TEXCOORD, VTX_16), END.
	static uint[] Quad (double x, double[] ys, double[] zs)
	{
		return new uint[] { 0x22232240, 1, 0, Vtx (x, ys[0]), Vtx (zs[0], 0), 0x20, 0x22232223, Vtx (x, ys[0]), Vtx (zs[1], 0),
		                    0x200020, Vtx (x, ys[1]), Vtx (zs[1], 0), 0x200000, 0x4123, Vtx (x, ys[1]), Vtx (zs[0], 0) };
	}

	static byte[] Sky (ushort color)
	{
		var b = new BmdWriter (12);
		b.AddMaterial ("sky", -1, -1, 0, 31, color);
		b.AddDisplayList (Quad (-2, new[] { -7.9, 7.9 }, new[] { -7.9, 7.9 }));
		b.AddBone (0, "sky", 0, 0);
		return b.ToArray ();
	}

	static byte[] Level ()
	{
		var b = new BmdWriter (10);
		b.AddTexture ("grass", 2, 2, 7, false, 0xE0, 0x83, 0xE0, 0x83, 0xE0, 0x83, 0xE0, 0x83);
		b.AddMaterial ("wall", 0, -1, 0, 31, 0x7FFF);
		b.AddMaterial ("bare", -1, -1, 0, 31, 0x7FFF);
		b.AddDisplayList (Quad (0, new[] { 0.0, 6 }, new[] { 1.5, 7.5 }));
		b.AddDisplayList (Quad (0, new[] { 7.0, 7.5 }, new[] { 1.5, 2 }));
		b.AddBone (3, "walls", 0, 0, 1, 1);
		return b.ToArray ();
	}

	/// <summary>
	/// The overlay: +0 the header pointer; header at 0x10; the all-stars object table at 0x40
	/// (entries at 0x48: standard and simple, layer 0); standard object at 0x80, simple one at
	/// 0x90; the star-layer table at 0xA0 (one entry) and star 1's object table at 0xB0 with
	/// its standard object at 0xC0.
	/// </summary>
	public static string Make ()
	{
		var rom = new RomBuilder ();
		ushort model = rom.AddFile (Level (), "data/level.bmd");
		rom.AddFile (Sky (0x7FE0), "data/vrbox/vr01.bmd");
		rom.AddFile (Sky (0x7C1F), "data/vrbox/vr02.bmd");
		var ovl = new MemoryStream (new byte[0xD0]);
		var w = new BinaryWriter (ovl);
		Action<int, uint[]> put = (at, words) => { ovl.Position = at; foreach (uint v in words) w.Write (v); };
		put (0, new[] { Ram + 0x10 });
		put (0x10, new uint[] { 0, Ram + 0x40, 0, 0, Ram + 0xA0, 1, model, 1 });
		put (0x40, new uint[] { 2, Ram + 0x48, 0x0100, Ram + 0x80, 0x0105, Ram + 0x90 });
		put (0x80, new uint[] { 0x0FA00010, 0x13881388, 0x00010000, 0x00030002, 0x13880620, 0x13881388 });
		put (0xA0, new uint[] { Ram + 0xB0, 0, 0, 0, 1, Ram + 0xB8, 0x0120, Ram + 0xC0, 0x13880030, 0x157C1194 });
		rom.AddOverlay (103, Ram, ovl.ToArray ());
		return rom.Save (Path.GetTempFileName ());
	}
}
