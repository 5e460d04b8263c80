using OpenTK.Graphics.OpenGL;

/// <summary>
/// Tracks which client arrays are enabled, so that switching between pieces only calls GL for the
/// arrays that change.
/// </summary>
public class CClientStateCache
{
	private bool[] m_State = new bool[4];
	private static readonly ArrayCap[] m_Arrays =
		{ ArrayCap.VertexArray, ArrayCap.ColorArray, ArrayCap.TextureCoordArray, ArrayCap.NormalArray };

	public void SetClientState (bool vertex, bool color, bool texcoord, bool normal)
	{
		bool[] wanted = { vertex, color, texcoord, normal };
		for (int i = 0; i < 4; i++)
		{
			if (wanted[i] == m_State[i])
				continue;
			if (wanted[i])
				GL.EnableClientState (m_Arrays[i]);
			else
				GL.DisableClientState (m_Arrays[i]);
			m_State[i] = wanted[i];
		}
	}
}
