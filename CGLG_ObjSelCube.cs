/*
 * Draws a selection marker around a positioned map object: a small cube with opaque edges and
 * see-through faces, plus an open four-walled column running from the cube's bottom face down to y
 * = -64. The constructor builds one set of vertices, colors and byte indices and uploads it to
 * three buffer objects, or, if that throws, compiles the same drawing into a display list. Update
 * must be given the selected object before RenderActually draws anything, and it caches the
 * transform that RenderActually applies. Dispose frees whichever GL resource the constructor made.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using GL = OpenTK.Graphics.OpenGL.GL;

public class CGLG_ObjSelCube : IGLGeometry, IDisposable
{
	/// <summary>
	/// Object being marked; null makes RenderActually draw nothing.
	/// </summary>
	private IPositionedObject m_SelObject;

	/// <summary>
	/// World placement built by Update; only read while m_SelObject is non-null.
	/// </summary>
	private Matrix4 m_PosMatrix;

	public CGLG_ObjSelCube(CClientStateCache cscache, uint color)
		: base(cscache)
	{
		m_SelObject = null;
		// Three parallel lists: list holds x, y, z per vertex, list2 one packed color per vertex,
		// and list3 byte indices into both, so vertex n uses list[3n..3n+2] and list2[n].
		List<float> list = new List<float>();
		List<uint> list2 = new List<uint>();
		List<byte> list3 = new List<byte>();
		// Vertices 0-7 are the cube corners at ±0.0505. Each color has its top byte, which is read
		// as alpha, forced to 0xFF so the edges are opaque.
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 4278190080u);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 4278190080u);
		// 24 indices at byte offset 0 form twelve line pairs, one per cube edge.
		list3.Add(4);
		list3.Add(1);
		list3.Add(1);
		list3.Add(6);
		list3.Add(6);
		list3.Add(7);
		list3.Add(7);
		list3.Add(4);
		list3.Add(5);
		list3.Add(3);
		list3.Add(3);
		list3.Add(0);
		list3.Add(0);
		list3.Add(2);
		list3.Add(2);
		list3.Add(5);
		list3.Add(5);
		list3.Add(7);
		list3.Add(2);
		list3.Add(4);
		list3.Add(3);
		list3.Add(6);
		list3.Add(0);
		list3.Add(1);
		// Vertices 8-15 repeat the same corners with a lower alpha, so the faces drawn from them
		// are see-through while sharing positions with the edges.
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 2147483648u);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 2147483648u);
		// 36 indices at byte offset 24 form twelve triangles, two per cube face.
		list3.Add(12);
		list3.Add(9);
		list3.Add(14);
		list3.Add(12);
		list3.Add(14);
		list3.Add(15);
		list3.Add(15);
		list3.Add(14);
		list3.Add(11);
		list3.Add(15);
		list3.Add(11);
		list3.Add(13);
		list3.Add(13);
		list3.Add(11);
		list3.Add(8);
		list3.Add(13);
		list3.Add(8);
		list3.Add(10);
		list3.Add(10);
		list3.Add(8);
		list3.Add(9);
		list3.Add(10);
		list3.Add(9);
		list3.Add(12);
		list3.Add(12);
		list3.Add(15);
		list3.Add(13);
		list3.Add(12);
		list3.Add(13);
		list3.Add(10);
		list3.Add(8);
		list3.Add(11);
		list3.Add(14);
		list3.Add(8);
		list3.Add(14);
		list3.Add(9);
		// Vertices 16-23 are four corners at y = -64 followed by four at the cube's bottom face,
		// forming a column under the cube.
		list.Add(-0.0505f);
		list.Add(-64f);
		list.Add(-0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(0.0505f);
		list.Add(-64f);
		list.Add(-0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(-0.0505f);
		list.Add(-64f);
		list.Add(0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(0.0505f);
		list.Add(-64f);
		list.Add(0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(-0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 3489660928u);
		list.Add(0.0505f);
		list.Add(-0.0505f);
		list.Add(0.0505f);
		list2.Add(color | 3489660928u);
		// 24 indices at byte offset 60 form eight triangles for the column's four side walls,
		// leaving the top and bottom open. The index data totals 84 bytes, and every value is
		// below 24, so one byte per index is enough.
		list3.Add(22);
		list3.Add(18);
		list3.Add(19);
		list3.Add(23);
		list3.Add(22);
		list3.Add(19);
		list3.Add(23);
		list3.Add(19);
		list3.Add(17);
		list3.Add(21);
		list3.Add(23);
		list3.Add(17);
		list3.Add(21);
		list3.Add(17);
		list3.Add(16);
		list3.Add(20);
		list3.Add(21);
		list3.Add(16);
		list3.Add(20);
		list3.Add(16);
		list3.Add(18);
		list3.Add(22);
		list3.Add(20);
		list3.Add(18);
		m_Fallback = false;
		try
		{
			// Slot 0 holds indices, slot 1 positions and slot 2 colors, and RenderActually binds
			// them by these slots. Sizes are in bytes: one per index and four per float or packed
			// color.
			m_VBOID = new uint[3];
			GL.GenBuffers(3, m_VBOID);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_VBOID[0]);
			GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(list3.Count), list3.ToArray(), BufferUsageHint.StaticDraw);
			GL.BindBuffer(BufferTarget.ArrayBuffer, m_VBOID[1]);
			GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(list.Count * 4), list.ToArray(), BufferUsageHint.StaticDraw);
			GL.BindBuffer(BufferTarget.ArrayBuffer, m_VBOID[2]);
			GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(list2.Count * 4), list2.ToArray(), BufferUsageHint.StaticDraw);
		}
		catch (Exception)
		{
			// If any buffer call throws, the same geometry is compiled into a display list
			// instead, and m_Fallback tells ReleaseGeometry and RenderActually which path to use.
			m_Fallback = true;
			m_NormalDL = (uint)GL.GenLists(1);
			GL.NewList(m_NormalDL, ListMode.Compile);
			GL.Begin(BeginMode.Lines);
			for (int i = 0; i < 24; i++)
			{
				ushort index = list3[i];
				uint rgba = list2[index];
				// Unpacks the low byte as red up through the top byte as alpha.
				GL.Color4((byte)(rgba & 0xFF), (byte)((rgba >> 8) & 0xFF), (byte)((rgba >> 16) & 0xFF), (byte)((rgba >> 24) & 0xFF));
				GL.Vertex3(list[index * 3], list[index * 3 + 1], list[index * 3 + 2]);
			}
			GL.End();
			GL.Begin(BeginMode.Triangles);
			for (int j = 0; j < 36; j++)
			{
				ushort index = list3[j + 24];
				uint rgba = list2[index];
				GL.Color4((byte)(rgba & 0xFF), (byte)((rgba >> 8) & 0xFF), (byte)((rgba >> 16) & 0xFF), (byte)((rgba >> 24) & 0xFF));
				GL.Vertex3(list[index * 3], list[index * 3 + 1], list[index * 3 + 2]);
			}
			GL.End();
			// These stencil and cull state changes are recorded into the list, so each CallList
			// replays both column passes the same way the buffer path does.
			GL.Enable(EnableCap.StencilTest);
			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Front);
			GL.ColorMask(false, false, false, false);
			GL.DepthMask(false);
			GL.StencilFunc(StencilFunction.Always, 1, 1);
			GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
			GL.Begin(BeginMode.Triangles);
			for (int k = 0; k < 24; k++)
			{
				ushort index = list3[k + 60];
				uint rgba = list2[index];
				GL.Color4((byte)(rgba & 0xFF), (byte)((rgba >> 8) & 0xFF), (byte)((rgba >> 16) & 0xFF), (byte)((rgba >> 24) & 0xFF));
				GL.Vertex3(list[index * 3], list[index * 3 + 1], list[index * 3 + 2]);
			}
			GL.End();
			GL.CullFace(CullFaceMode.Back);
			GL.ColorMask(true, true, true, true);
			GL.DepthMask(true);
			GL.StencilFunc(StencilFunction.Notequal, 1, 1);
			GL.StencilOp(StencilOp.Zero, StencilOp.Zero, StencilOp.Zero);
			GL.Begin(BeginMode.Triangles);
			for (int l = 0; l < 24; l++)
			{
				ushort index = list3[l + 60];
				uint rgba = list2[index];
				GL.Color4((byte)(rgba & 0xFF), (byte)((rgba >> 8) & 0xFF), (byte)((rgba >> 16) & 0xFF), (byte)((rgba >> 24) & 0xFF));
				GL.Vertex3(list[index * 3], list[index * 3 + 1], list[index * 3 + 2]);
			}
			GL.End();
			GL.Disable(EnableCap.StencilTest);
			GL.Disable(EnableCap.CullFace);
			GL.EndList();
		}
	}

	/// <summary>
	/// Called only from Dispose(true); the GL context that created the resources must be current.
	/// </summary>
	private void ReleaseGeometry()
	{
		if (m_Fallback)
		{
			GL.DeleteLists(m_NormalDL, 1);
		}
		else
		{
			GL.DeleteBuffers(3, m_VBOID);
			m_VBOID = null;
		}
	}

	public override bool IsTranslucent()
	{
		return false;
	}

	public virtual void Update(IPositionedObject sel)
	{
		m_SelObject = sel;
		if (m_SelObject == null)
		{
			return;
		}
		// Rebuilt on every call, so an object that moves needs Update again before rendering.
		m_PosMatrix = Matrix4.CreateTranslation(m_SelObject.XPos, m_SelObject.YPos, m_SelObject.ZPos);
		if (m_SelObject.GetObjType() == MapObjectType.ENTRANCE)
		{
			// YRot counts steps of π/8, so YRot = 4 gives π/2, a quarter turn. The rotation is the
			// first operand, so it turns the cube about its own center before the translation
			// moves it into place.
			m_PosMatrix = Matrix4.Mult(Matrix4.CreateRotationY((float)(m_SelObject.YRot * Math.PI / 8.0)), m_PosMatrix);
		}
	}

	public override void RenderActually()
	{
		if (m_SelObject == null)
		{
			return;
		}
		// Binding texture 0 makes the marker show only its vertex colors.
		GL.DisableClientState(ArrayCap.ColorArray);
		GL.BindTexture(TextureTarget.Texture2D, 0);
		// The push and pop keep the object's transform from affecting geometry drawn later.
		GL.PushMatrix();
		GL.MultMatrix(ref m_PosMatrix);
		if (m_Fallback)
		{
			// The display list uses immediate-mode calls, so no client arrays are enabled.
			m_CSCache.SetClientState(false, false, false, false);
			GL.CallList(m_NormalDL);
		}
		else
		{
			m_CSCache.SetClientState(true, true, false, false);
			GL.BindBuffer(BufferTarget.ArrayBuffer, m_VBOID[1]);
			GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
			GL.BindBuffer(BufferTarget.ArrayBuffer, m_VBOID[2]);
			GL.ColorPointer(4, ColorPointerType.UnsignedByte, 0, IntPtr.Zero);
			GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_VBOID[0]);
			// Edges are drawn first, then the see-through faces starting at byte offset 24.
			GL.DrawElements(BeginMode.Lines, 24, DrawElementsType.UnsignedByte, IntPtr.Zero);
			GL.DrawElements(BeginMode.Triangles, 36, DrawElementsType.UnsignedByte, new IntPtr(24));
			GL.Enable(EnableCap.StencilTest);
			GL.Enable(EnableCap.CullFace);
			// First column pass: only back faces are drawn, with color and depth writes off, and
			// they set stencil to 1 wherever they pass the depth test.
			GL.CullFace(CullFaceMode.Front);
			GL.ColorMask(false, false, false, false);
			GL.DepthMask(false);
			GL.StencilFunc(StencilFunction.Always, 1, 1);
			GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
			GL.DrawElements(BeginMode.Triangles, 24, DrawElementsType.UnsignedByte, new IntPtr(60));
			// Second pass: front faces are drawn in color only where that stencil mark is absent.
			// Because all three stencil ops are Zero, every front-face fragment also resets the
			// stencil value it touches.
			GL.CullFace(CullFaceMode.Back);
			GL.ColorMask(true, true, true, true);
			GL.DepthMask(true);
			GL.StencilFunc(StencilFunction.Notequal, 1, 1);
			GL.StencilOp(StencilOp.Zero, StencilOp.Zero, StencilOp.Zero);
			GL.DrawElements(BeginMode.Triangles, 24, DrawElementsType.UnsignedByte, new IntPtr(60));
			GL.Disable(EnableCap.StencilTest);
			GL.Disable(EnableCap.CullFace);
		}
		GL.PopMatrix();
		// Leaves the color array enabled on return, whatever its state was before the call.
		GL.EnableClientState(ArrayCap.ColorArray);
	}

	/// <summary>
	/// Only the disposing path frees GL resources, and no finalizer here calls this with false.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseGeometry();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
