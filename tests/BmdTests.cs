using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using Xunit;

public class BmdTests
{
	const ushort Red = 0x001F, Green = 0x03E0, Blue = 0x7C00, White = 0x7FFF;

	// Chunk "level" (ID 5): one pair a texture format, material i with texture i, on a quad.
	// Chunk "sky" (ID 9): an untextured translucent material on strips.
	static CBMD Model ()
	{
		var b = new BmdWriter (12);
		b.AddPalette ("pal", Red, Green, Blue, White, 0x0010, 0);
		b.AddTexture ("a3i5", 2, 1, 1, false, 0xE1, 0x62);
		b.AddTexture ("pal4", 4, 1, 2, true, 0xE4);
		b.AddTexture ("pal16", 2, 1, 3, false, 0x10);
		b.AddTexture ("pal256", 2, 1, 4, true, 0, 4);
		// 16x4: four blocks in modes 0-3 (block 2 at palette offset 1), texels 0-3 on row 0.
		b.AddTexture ("comp", 16, 4, 5, false, 0xE4, 0x01, 0, 0, 0xE4, 0, 0, 0, 0xE4, 0, 0, 0, 0xE4, 0, 0, 0,
		              0x00, 0x00, 0x00, 0x40, 0x01, 0x80, 0x00, 0xC0);
		b.AddTexture ("a5i3", 2, 1, 6, false, 0xFB, 0x81);
		b.AddTexture ("direct", 3, 1, 7, false, 0x1F, 0x80, 0x00, 0xFC, 0xE0, 0x03);
		for (int i = 0; i < 7; i++)
			b.AddMaterial ("m" + i, i, 0, i == 6 ? 0x50000u : i == 5 ? 0x20000u : 0, 31, White);
		b.AddMaterial ("plain", -1, -1, 0, 16, Green);
		// BEGIN quads, TEXCOORD, VTX_16 (-1,-1,0), TEXCOORD (2,0), VTX_10 (1,-1,0), TEXCOORD (2,1),
		// VTX_XY (1,1), TEXCOORD (0,1), VTX_XZ (-1,0), END.
		b.AddDisplayList (0x22232240, 1, 0, 0xF000F000, 0, 0x20, 0x22252224, 0x000F0040, 0x00100020, 0x10001000,
		                  0x00100000, 0x4126, 0x0000F000);
		// MTX_RESTORE, MTX_MULT_4x3 (skipped), BEGIN triangle strip, COLOR red, VTX_16 (0,0,1),
		// VTX_YZ (1,2), VTX_DIFF, NORMAL, VTX_DIFF, BEGIN quad strip, VTX_XY x4, END.
		b.AddDisplayList (0x20401914, 0, 0x23, 0x24, 0x28, 0x25, 0x26, 0x27, 0x40, 0x41, 0x23, 0x22, 0x21, 0x20, 2, Red,
		                  0x21282723, 0, 0x1000, 0x20001000, 0x000C0100, 0x40,
		                  0x25254028, 0x000C0100, 3, 0, 0x1000,
		                  0x412525, 0x10000000, 0x10001000);
		b.AddBone (5, "level", 0, 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0);
		b.AddBone (9, "sky", 7, 1);

		var rom = new RomBuilder ();
		ushort id = rom.AddFile (b.ToArray (), "data/test.bmd");
		string path = rom.Save (Path.GetTempFileName ());
		try { return new CBMD (new CNitroFile (new CNitroROM (path), id)); }
		finally { File.Delete (path); }
	}

	static uint[] Pixels (CBMD.CMatPolyPair pair)
	{
		uint[] argb = new uint[pair.m_Texture.Length / 4];
		Buffer.BlockCopy (pair.m_Texture, 0, argb, 0, pair.m_Texture.Length);
		return argb;
	}

	[Fact]
	public void ReadsChunksPairsAndTexturesOfEveryFormat ()
	{
		CBMD model = Model ();
		Assert.Equal (4.096f, model.m_ScaleFactor);
		Assert.Equal (new[] { "5 level", "9 sky" }, model.m_ModelChunks.Select (c => c.m_ID + " " + c.m_Name));
		CBMD.CMatPolyPair[] pairs = model.m_ModelChunks[0].m_MatPolyPairs;
		Assert.Equal ("0 m0 a3i5,1 m1 pal4,2 m2 pal16,3 m3 pal256,4 m4 comp,5 m5 a5i3,6 m6 direct",
		              string.Join (",", pairs.Select (p => p.m_ID + " " + p.m_Name + " " + p.m_TexName)));
		CBMD.CMatPolyPair plain = model.m_ModelChunks[1].m_MatPolyPairs[0];
		Assert.Equal ("7 plain", plain.m_ID + " " + plain.m_Name);
		Assert.Null (plain.m_Texture);

		Assert.Equal (new uint[] { 0xFF00FF00, 0x6D0000FF }, Pixels (pairs[0]));
		// Colour 0 is transparent only with the flag (pal4, pal256), not in pal16.
		Assert.Equal (new uint[] { 0x00FF0000, 0xFF00FF00, 0xFF0000FF, 0xFFFFFFFF }, Pixels (pairs[1]));
		Assert.Equal (new uint[] { 0xFFFF0000, 0xFF00FF00 }, Pixels (pairs[2]));
		Assert.Equal (new uint[] { 0x00FF0000, 0xFF830000 }, Pixels (pairs[3]));
		Assert.Equal (new uint[] { 0xFFFFFFFF, 0x8300FF00 }, Pixels (pairs[5]));
		Assert.Equal (new uint[] { 0xFFFF0000, 0xFF0000FF, 0x0000FF00 }, Pixels (pairs[6]));
		// 4x4 compressed, row 0 of each block: mode 0 (texel 3 clear), mode 1 (texel 2 the half
		// mix), mode 2 (four colours from offset 1), mode 3 (5:3 and 3:5 mixes); then pixel (0,1).
		Assert.Equal ("16x4", pairs[4].m_TexWidth + "x" + pairs[4].m_TexHeight);
		Assert.Equal (new uint[] {
			0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0,
			0xFFFF0000, 0xFF00FF00, 0xFF7B7B00, 0,
			0xFF0000FF, 0xFFFFFFFF, 0xFF830000, 0xFF000000,
			0xFFFF0000, 0xFF00FF00, 0xFF9C5A00, 0xFF5A9C00,
			0xFF00FF00 }, Pixels (pairs[4]).Take (17));
	}

	static float[] Positions (CBMD.CMatPolyPair pair)
	{
		return pair.m_Polygons.SelectMany (p => p).SelectMany (v => new[] { v.m_Position.X, v.m_Position.Y, v.m_Position.Z }).ToArray ();
	}

	[Fact]
	public void DecodesDisplayListCommandsAndPrimitiveKinds ()
	{
		CBMD model = Model ();
		CBMD.CMatPolyPair quad = model.m_ModelChunks[0].m_MatPolyPairs[6];
		Assert.Equal (new float[] { -1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0 }, Positions (quad));
		Assert.Equal (new float[] { 0, 0, 2, 0, 2, 1, 0, 1 }, quad.m_Polygons[0].SelectMany (v => new[] { v.m_TexCoord.X, v.m_TexCoord.Y }));
		// Without COLOR the vertices take the material's diffuse colour.
		Assert.Equal (-1, quad.m_Polygons[0][0].m_Color.ToArgb ());

		CBMD.CMatPolyPair strips = model.m_ModelChunks[1].m_MatPolyPairs[0];
		// Triangle strip a b c d: (a b c) (c b d); quad strip e f g h: (e f h g).
		Assert.Equal (new float[] {
			0, 0, 1, 0, 1, 2, 0.0625f, 0.9375f, 2,
			0.0625f, 0.9375f, 2, 0, 1, 2, 0.125f, 0.875f, 2,
			0, 0, 2, 1, 0, 2, 1, 1, 2, 0, 1, 2 }, Positions (strips));
		Assert.Equal (new[] { 3, 3, 4 }, strips.m_Polygons.Select (p => p.Length));
		Assert.Equal (unchecked ((int) 0xFFFF0000), strips.m_Polygons[2][3].m_Color.ToArgb ());
	}

	static byte[] Pixel (int x, int y)
	{
		byte[] rgb = new byte[3];
		GL.ReadPixels (x, y, 1, 1, PixelFormat.Rgb, PixelType.UnsignedByte, rgb);
		return rgb;
	}

	[Fact]
	public void PartDrawsTexturedAtScaleAndWhiteWhenPicking ()
	{
		CBMD model = Model ();
		var form = new Form ();
		var glc = new OpenTK.GLControl { Dock = DockStyle.Fill };
		byte[][] seen = new byte[6][];
		int[] wrap = new int[3];
		bool[] translucent = new bool[3];
		glc.Load += (s, e) => {
			int w = glc.Width, h = glc.Height;
			GL.Viewport (0, 0, w, h);
			GL.Enable (EnableCap.Texture2D);
			var cache = new CClientStateCache ();
			// The quad spans -1..1 at scale 0.5: the middle half of the view, texels 0 and 1 of the direct texture.
			var part = new CGLG_BMDPart (cache, 0.5f, model.m_ModelChunks[0].m_MatPolyPairs[6]);
			var a5i3 = new CGLG_BMDPart (cache, 1, model.m_ModelChunks[0].m_MatPolyPairs[5]);
			var plain = new CGLG_BMDPart (cache, 1, model.m_ModelChunks[1].m_MatPolyPairs[0]);
			translucent = new[] { part.IsTranslucent (), a5i3.IsTranslucent (), plain.IsTranslucent () };
			GL.Clear (ClearBufferMask.ColorBufferBit);
			part.Render ();
			part.RenderPicking ();
			seen[0] = Pixel (w * 3 / 8, h / 2);
			part.Toggle (true);
			part.Render ();
			seen[1] = Pixel (w * 3 / 8, h / 2);
			seen[2] = Pixel (w * 5 / 8, h / 2);
			seen[3] = Pixel (w / 8, h / 2);
			GL.GetTexParameter (TextureTarget.Texture2D, GetTextureParameter.TextureWrapS, out wrap[0]);
			GL.GetTexParameter (TextureTarget.Texture2D, GetTextureParameter.TextureWrapT, out wrap[1]);
			GL.Color3 (1f, 1f, 1f);
			part.RenderPicking ();
			seen[4] = Pixel (w * 5 / 8, h / 2);
			a5i3.Toggle (true);
			a5i3.Render ();
			GL.GetTexParameter (TextureTarget.Texture2D, GetTextureParameter.TextureWrapT, out wrap[2]);
			part.Dispose ();
			a5i3.Dispose ();
			plain.Dispose ();
		};
		form.Controls.Add (glc);
		form.Show ();
		form.Close ();

		Assert.Equal (new[] { false, true, true }, translucent);
		Assert.Equal (new byte[] { 0, 0, 0 }, seen[0]);
		Assert.Equal (new byte[] { 255, 0, 0 }, seen[1]);
		Assert.Equal (new byte[] { 0, 0, 255 }, seen[2]);
		Assert.Equal (new byte[] { 0, 0, 0 }, seen[3]);
		Assert.Equal (new byte[] { 255, 255, 255 }, seen[4]);
		Assert.Equal (new[] { (int) TextureWrapMode.MirroredRepeat, (int) TextureWrapMode.ClampToEdge, (int) TextureWrapMode.Repeat }, wrap);
	}
}
