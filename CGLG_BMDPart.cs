using System;
using OpenTK.Graphics.OpenGL;

/// <summary>
/// One material/display list pair of a model, drawn from two display lists: m_NormalDL with the
/// pair's texture, vertex colours and alpha, and m_NormalDL + 1 with positions alone for the
/// picking pass. Positions are multiplied by the scale given.
/// </summary>
public class CGLG_BMDPart : IGLGeometry, IDisposable
{
	private int m_TexID;
	private bool m_Translucent;

	public CGLG_BMDPart (CClientStateCache cscache, float scale, CBMD.CMatPolyPair pair)
		: base (cscache)
	{
		m_Translucent = pair.m_Alpha < 31;
		if (pair.m_Texture != null)
		{
			for (int i = 3; i < pair.m_Texture.Length; i += 4)
				if (pair.m_Texture[i] != 0 && pair.m_Texture[i] != 255)
					m_Translucent = true;

			m_TexID = GL.GenTexture ();
			GL.BindTexture (TextureTarget.Texture2D, m_TexID);
			GL.TexImage2D (TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, (int) pair.m_TexWidth, (int) pair.m_TexHeight, 0,
			               PixelFormat.Bgra, PixelType.UnsignedByte, pair.m_Texture);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int) TextureMinFilter.Nearest);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int) TextureMagFilter.Nearest);
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapS, WrapMode (pair.m_TexParams, 16));
			GL.TexParameter (TextureTarget.Texture2D, TextureParameterName.TextureWrapT, WrapMode (pair.m_TexParams, 17));
			GL.BindTexture (TextureTarget.Texture2D, 0);
		}

		byte alpha = (byte) (pair.m_Alpha * 255 / 31);
		m_NormalDL = (uint) GL.GenLists (2);
		for (uint list = 0; list < 2; list++)
		{
			GL.NewList (m_NormalDL + list, ListMode.Compile);
			for (int nvtx = 3; nvtx <= 4; nvtx++)
			{
				GL.Begin (nvtx == 3 ? PrimitiveType.Triangles : PrimitiveType.Quads);
				foreach (CBMD.CVertex[] poly in pair.m_Polygons)
				{
					if (poly.Length != nvtx)
						continue;
					foreach (CBMD.CVertex v in poly)
					{
						if (list == 0)
						{
							GL.Color4 (v.m_Color.R, v.m_Color.G, v.m_Color.B, alpha);
							if (pair.m_Texture != null)
								GL.TexCoord2 (v.m_TexCoord.X / pair.m_TexWidth, v.m_TexCoord.Y / pair.m_TexHeight);
						}
						GL.Vertex3 (v.m_Position * scale);
					}
				}
				GL.End ();
			}
			GL.EndList ();
		}
	}

	/// <summary>
	/// Repeat bit (16 for S, 17 for T) off: clamp; on: repeat, mirrored when the flip bit (2 above) is on.
	/// </summary>
	private static int WrapMode (uint texparams, int bit)
	{
		if ((texparams >> bit & 1) == 0)
			return (int) TextureWrapMode.ClampToEdge;
		return (int) ((texparams >> (bit + 2) & 1) != 0 ? TextureWrapMode.MirroredRepeat : TextureWrapMode.Repeat);
	}

	public override bool IsTranslucent ()
	{
		return m_Translucent;
	}

	public override void RenderActually ()
	{
		// The lists carry their own vertices: no client arrays.
		m_CSCache.SetClientState (false, false, false, false);
		GL.BindTexture (TextureTarget.Texture2D, m_Picking ? 0 : m_TexID);
		GL.CallList (m_NormalDL + (m_Picking ? 1u : 0u));
	}

	public void Dispose ()
	{
		if (m_TexID != 0)
			GL.DeleteTexture (m_TexID);
		GL.DeleteLists (m_NormalDL, 2);
	}
}
