/// <summary>
/// Base of every piece that the 3D view draws. A piece draws only while it is toggled on; it
/// starts off. The picking pass draws through RenderPicking, during which m_Picking is set.
/// </summary>
public abstract class IGLGeometry
{
	protected CClientStateCache m_CSCache;
	// Buffer objects, or the display list that stands in for them when buffers fail (m_Fallback).
	protected uint[] m_VBOID;
	protected uint m_NormalDL;
	protected bool m_Fallback;
	protected bool m_Picking;
	private bool m_Enabled;

	public IGLGeometry (CClientStateCache cscache)
	{
		m_CSCache = cscache;
		m_Enabled = false;
	}

	public abstract bool IsTranslucent ();

	public abstract void RenderActually ();

	public void Toggle (bool enabled)
	{
		m_Enabled = enabled;
	}

	public void Render ()
	{
		if (m_Enabled)
			RenderActually ();
	}

	public void RenderPicking ()
	{
		m_Picking = true;
		Render ();
		m_Picking = false;
	}
}
