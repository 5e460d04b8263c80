using OpenTK.Graphics.OpenGL;

/// <summary>
/// Sets the four client arrays that a piece asks for. Every array is set on every call, since a
/// piece may also change one directly (CGLG_ObjSelCube does) behind the caller's back.
/// </summary>
public class CClientStateCache
{
	private static readonly ArrayCap[] m_Arrays =
		{ ArrayCap.VertexArray, ArrayCap.ColorArray, ArrayCap.TextureCoordArray, ArrayCap.NormalArray };

	public void SetClientState (bool vertex, bool color, bool texcoord, bool normal)
	{
		bool[] wanted = { vertex, color, texcoord, normal };
		for (int i = 0; i < 4; i++)
		{
			if (wanted[i])
				GL.EnableClientState (m_Arrays[i]);
			else
				GL.DisableClientState (m_Arrays[i]);
		}
	}
}
