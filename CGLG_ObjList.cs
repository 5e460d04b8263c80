using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

/// <summary>
/// A small cube (half size 0.05) at the position of each object of one list. Buffers: 0 the
/// vertices (24 a cube, six quads), 1 the colour of the visible pass, 2 the colour of the picking
/// pass, which is the object's m_UniqueID (red = low byte ... alpha = top byte, so reading the
/// pixel back as RGBA bytes into a uint gives the ID). Colours are packed with red in the low
/// byte and alpha in the high byte; the given colour is used as it is.
/// </summary>
public class CGLG_ObjList : IGLGeometry, IDisposable
{
	private List<IPositionedObject> m_Objects;
	private uint m_Color;
	private int m_Count;

	public CGLG_ObjList (CClientStateCache cscache, List<IPositionedObject> objects, uint color)
		: base (cscache)
	{
		m_Objects = objects;
		m_Color = color;
		m_VBOID = new uint[3];
		GL.GenBuffers (3, m_VBOID);
		UpdateAll ();
	}

	static float[] CubeAt (IPositionedObject obj)
	{
		float[] verts = new float[72];
		float[] centre = { obj.XPos, obj.YPos, obj.ZPos };
		int n = 0;
		// Each face: its axis at -0.05 or +0.05, the other two going round the square.
		for (int axis = 0; axis < 3; axis++)
			for (int side = -1; side <= 1; side += 2)
				for (int corner = 0; corner < 4; corner++, n += 3)
				{
					verts[n + axis] = centre[axis] + side*0.05f;
					verts[n + (axis + 1)%3] = centre[(axis + 1)%3] + (corner == 1 || corner == 2 ? 0.05f : -0.05f);
					verts[n + (axis + 2)%3] = centre[(axis + 2)%3] + (corner >= 2 ? 0.05f : -0.05f);
				}
		return verts;
	}

	/// <summary>
	/// Rebuilds every buffer: after objects were added to the list.
	/// </summary>
	public void UpdateAll ()
	{
		m_Count = m_Objects.Count;
		float[] verts = new float[m_Count*72];
		uint[] colors = new uint[m_Count*24], ids = new uint[m_Count*24];
		for (int i = 0; i < m_Count; i++)
		{
			CubeAt (m_Objects[i]).CopyTo (verts, i*72);
			for (int j = 0; j < 24; j++)
			{
				colors[i*24 + j] = m_Color;
				ids[i*24 + j] = m_Objects[i].m_UniqueID;
			}
		}
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[0]);
		GL.BufferData (BufferTarget.ArrayBuffer, new IntPtr (verts.Length*4), verts, BufferUsageHint.DynamicDraw);
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[1]);
		GL.BufferData (BufferTarget.ArrayBuffer, new IntPtr (colors.Length*4), colors, BufferUsageHint.StaticDraw);
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[2]);
		GL.BufferData (BufferTarget.ArrayBuffer, new IntPtr (ids.Length*4), ids, BufferUsageHint.StaticDraw);
		GL.BindBuffer (BufferTarget.ArrayBuffer, 0);
	}

	/// <summary>
	/// Moves the cube of the object at index in the list to where the object now is.
	/// </summary>
	public void Update (int index)
	{
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[0]);
		GL.BufferSubData (BufferTarget.ArrayBuffer, new IntPtr (index*72*4), new IntPtr (72*4), CubeAt (m_Objects[index]));
		GL.BindBuffer (BufferTarget.ArrayBuffer, 0);
	}

	public override bool IsTranslucent ()
	{
		return false;
	}

	public override void RenderActually ()
	{
		if (m_Count == 0)
			return;
		GL.BindTexture (TextureTarget.Texture2D, 0);
		m_CSCache.SetClientState (true, true, false, false);
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[0]);
		GL.VertexPointer (3, VertexPointerType.Float, 0, IntPtr.Zero);
		GL.BindBuffer (BufferTarget.ArrayBuffer, m_VBOID[m_Picking ? 2 : 1]);
		GL.ColorPointer (4, ColorPointerType.UnsignedByte, 0, IntPtr.Zero);
		GL.DrawArrays (PrimitiveType.Quads, 0, m_Count*24);
		GL.BindBuffer (BufferTarget.ArrayBuffer, 0);
	}

	/// <summary>
	/// Deletes the buffers; runs with the GL context current.
	/// </summary>
	public void Dispose ()
	{
		if (m_VBOID != null)
			GL.DeleteBuffers (3, m_VBOID);
		m_VBOID = null;
	}
}
