/// <summary>
/// The settings of a level from its header in the level overlay. Background (+0x1C): 0 for no
/// sky, else N for the sky model data/vrbox/vrNN.bmd.
/// </summary>
public class CLevelSettings
{
	public byte Background;

	private CNitroOverlay m_Overlay;
	private uint m_LevelOffset;

	public CLevelSettings (CNitroOverlay ovl, uint leveloffset)
	{
		m_Overlay = ovl;
		m_LevelOffset = leveloffset;
		Background = ovl.Read8 (leveloffset + 0x1C);
	}

	public void SaveChanges ()
	{
		m_Overlay.Write8 (m_LevelOffset + 0x1C, Background);
	}
}
