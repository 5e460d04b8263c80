// Stand-in for OpenTK.GLControl (that package is not served here); own code. Only what the
// editor calls: a UserControl with a GL context on its own X11 window under Mono.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
	public class GLControl : UserControl
	{
		private IGraphicsContext m_Context;
		private IWindowInfo m_WindowInfo;
		private bool m_VSync;

		public GLControl ()
		{
			// GL draws every pixel: no background painting over it.
			SetStyle (ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle (ControlStyles.OptimizedDoubleBuffer, false);
		}

		public IGraphicsContext Context { get { return m_Context; } }

		public IWindowInfo WindowInfo { get { return m_WindowInfo; } }

		public bool VSync
		{
			get { return m_VSync; }
			set { m_VSync = value; if (m_Context != null) m_Context.SwapInterval = value ? 1 : 0; }
		}

		public void SwapBuffers ()
		{
			m_Context.SwapBuffers ();
		}

		// The handle exists before UserControl raises Load, so Load finds the context current.
		protected override void OnHandleCreated (EventArgs e)
		{
			Toolkit.Init (new ToolkitOptions { Backend = PlatformBackend.PreferNative });
			Type x11 = Type.GetType ("System.Windows.Forms.XplatUIX11, System.Windows.Forms");
			IntPtr display = (IntPtr) Static (x11, "DisplayHandle");
			IntPtr root = (IntPtr) Static (x11, "RootWindow");
			int screen = (int) Static (x11, "ScreenNo");

			// The XVisualInfo of the visual that the window was made with.
			WindowAttributes attrs;
			XGetWindowAttributes (display, Handle, out attrs);
			VisualTemplate template = new VisualTemplate { visualid = XVisualIDFromVisual (attrs.visual) };
			int count;
			IntPtr info = XGetVisualInfo (display, (IntPtr) 1 /* VisualIDMask */, ref template, out count);
			m_WindowInfo = Utilities.CreateX11WindowInfo (display, screen, Handle, root, info);
			XFree (info);

			m_Context = new GraphicsContext (new GraphicsMode (new ColorFormat (8, 8, 8, 8), 24, 8, 0, 0, 2), m_WindowInfo);
			m_Context.MakeCurrent (m_WindowInfo);
			m_Context.LoadAll ();
			m_Context.SwapInterval = m_VSync ? 1 : 0;
			base.OnHandleCreated (e);
		}

		protected override void OnHandleDestroyed (EventArgs e)
		{
			if (m_Context != null)
			{
				m_Context.Dispose ();
				m_Context = null;
			}
			base.OnHandleDestroyed (e);
		}

		private static object Static (Type type, string name)
		{
			return type.GetField (name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue (null);
		}

		// Only the leading fields are read; Size covers the whole Xlib struct.
		[StructLayout (LayoutKind.Sequential, Size = 256)]
		private struct WindowAttributes
		{
			public int x, y, width, height, border_width, depth;
			public IntPtr visual;
		}

		[StructLayout (LayoutKind.Sequential, Size = 128)]
		private struct VisualTemplate
		{
			public IntPtr visual;
			public IntPtr visualid;
		}

		[DllImport ("libX11")]
		private static extern int XGetWindowAttributes (IntPtr display, IntPtr window, out WindowAttributes attributes);

		[DllImport ("libX11")]
		private static extern IntPtr XVisualIDFromVisual (IntPtr visual);

		[DllImport ("libX11")]
		private static extern IntPtr XGetVisualInfo (IntPtr display, IntPtr mask, ref VisualTemplate template, out int count);

		[DllImport ("libX11")]
		private static extern int XFree (IntPtr data);
	}
}
