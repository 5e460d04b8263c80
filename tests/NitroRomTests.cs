using System;
using System.IO;
using System.Linq;
using Xunit;

public class NitroRomTests
{
	static byte[] Pattern (int length)
	{
		// The pattern repeats every 7 bytes with a step every 50, so it packs to under half its
		// size yet is not one repeated value.
		return Enumerable.Range (0, length).Select (i => (byte) (i % 7 * 3 + i / 50)).ToArray ();
	}

	[Fact]
	public void FindsFilesByNameThroughTheFolders ()
	{
		var b = new RomBuilder ();
		b.AddOverlay (0, 0x02000000, new byte[16]);
		ushort a = b.AddFile (new byte[] { 1 }, "data/a.bin");
		ushort vr = b.AddFile (new byte[] { 2 }, "data/vrbox/vr03.bmd");
		ushort top = b.AddFile (new byte[] { 3 }, "top.bin");
		var rom = new CNitroROM (b.Save (Path.GetTempFileName ()));

		Assert.Equal (vr, rom.GetFileIDFromName ("data/vrbox/vr03.bmd"));
		Assert.Equal (a, rom.GetFileIDFromName ("data/a.bin"));
		Assert.Equal (top, rom.GetFileIDFromName ("top.bin"));
		Assert.Equal (new byte[] { 2 }, new CNitroFile (rom, vr).m_Data);
		Assert.Throws<FileNotFoundException> (() => rom.GetFileIDFromName ("data/vrbox/vr04.bmd"));
		// Only full paths from the root match: a folder is not a file, and a bare name does not
		// find a file inside a folder.
		Assert.Throws<FileNotFoundException> (() => rom.GetFileIDFromName ("data/vrbox"));
		Assert.Throws<FileNotFoundException> (() => rom.GetFileIDFromName ("a.bin"));
	}

	[Fact]
	public void CompressedOverlayIsReadDecompressed ()
	{
		byte[] data = Pattern (3000);
		byte[] packed = RomBuilder.Compress (data);
		Assert.True (packed.Length < data.Length / 2);
		var b = new RomBuilder ();
		b.AddOverlay (103, 0x02100000, data, true);
		var ovl = new CNitroOverlay (new CNitroROM (b.Save (Path.GetTempFileName ())), 103);

		Assert.Equal (0x02100000u, ovl.m_RAMAddr);
		Assert.Equal (data, ovl.m_Data);
	}

	[Fact]
	public void SavedOverlaySurvivesReopening ()
	{
		byte[] data = Pattern (600);
		var b = new RomBuilder ();
		b.AddOverlay (103, 0x02100000, data, true);
		b.AddOverlay (104, 0x02100000, data);
		b.AddFile (new byte[] { 9, 9 }, "after.bin");
		string path = b.Save (Path.GetTempFileName ());
		long oldsize = new FileInfo (path).Length;

		var rom = new CNitroROM (path);
		var packed = new CNitroOverlay (rom, 103);
		var plain = new CNitroOverlay (rom, 104);
		packed.Write32 (0x10, 0xDEADBEEF);
		plain.Write8 (0x20, 0x55);
		rom.BeginRW ();
		packed.SaveChanges ();
		plain.SaveChanges ();
		rom.EndRW ();
		packed.Update ();
		Assert.Equal (0xDEADBEEF, packed.Read32 (0x10));

		// The compressed one no longer fits and moves to the end, stored plain; the other stays.
		Assert.InRange (new FileInfo (path).Length - oldsize, 600, 603);
		rom = new CNitroROM (path);
		Assert.Equal (0xDEADBEEF, new CNitroOverlay (rom, 103).Read32 (0x10));
		// The top byte of the entry's word at 0x1C holds the compression flag, and 0 marks the
		// overlay as stored plain.
		Assert.Equal (0, (int) (rom.Read32 (rom.GetOverlayEntryOffset (103) + 0x1C) >> 24));
		byte[] expected = (byte[]) data.Clone ();
		expected[0x20] = 0x55;
		Assert.Equal (expected, new CNitroOverlay (rom, 104).m_Data);
		// The file after the overlays still reads back, so the moved overlay did not overwrite it.
		Assert.Equal (new byte[] { 9, 9 }, new CNitroFile (rom, rom.GetFileIDFromName ("after.bin")).m_Data);
	}
}
