using System;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Xunit;

public class GLControlTests
{
	// A piece of the 3D view that fills the viewport with red.
	class Quad : IGLGeometry
	{
		public Quad () : base (new CClientStateCache ()) { }
		public override bool IsTranslucent () { return false; }
		public override void RenderActually ()
		{
			GL.Color3 (1f, 0f, 0f);
			GL.Rect (-1f, -1f, 1f, 1f);
		}
	}

	static byte[] Pixel ()
	{
		byte[] rgba = new byte[4];
		GL.ReadPixels (10, 10, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
		return rgba;
	}

	[Fact]
	public void LoadFindsContextAndPiecesDrawOnlyWhenOn ()
	{
		string version = null;
		byte[] on = null, off = null;
		var form = new Form ();
		var glc = new OpenTK.GLControl { Dock = DockStyle.Fill, VSync = false };
		glc.Load += (s, e) => {
			version = GL.GetString (StringName.Version);
			Assert.True (GraphicsContext.CurrentContext == glc.Context);
			var quad = new Quad ();
			GL.ClearColor (0f, 0f, 1f, 1f);
			GL.Clear (ClearBufferMask.ColorBufferBit);
			quad.Toggle (true);
			quad.Render ();
			on = Pixel ();
			GL.Clear (ClearBufferMask.ColorBufferBit);
			quad.Toggle (false);
			quad.Render ();
			off = Pixel ();
			glc.SwapBuffers ();
		};
		form.Controls.Add (glc);
		form.Show ();
		form.Close ();
		Console.WriteLine ("GL_VERSION " + version);
		Assert.Equal (new byte[] { 255, 0, 0, 255 }, on);
		Assert.Equal (new byte[] { 0, 0, 255, 255 }, off);
		Assert.Null (glc.Context);
	}
}
