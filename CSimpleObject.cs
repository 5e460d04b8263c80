/// <summary>
/// A simple object, 8 bytes: +0 object ID (bits 0-8), parameter 1 (bits 9-12) and parameter 2
/// (bits 13-15); +2/+4/+6 X/Y/Z (s16, thousandths). It has no rotation.
/// </summary>
public class CSimpleObject : IPositionedObject
{
	public CSimpleObject (CNitroOverlay ovl, uint offset, byte layer, uint index, bool isnew)
		: base (ovl, offset, 1, layer, index)
	{
		m_Params = new ushort[2];
		m_ParamMax = new ushort[] { 0xF, 0x7 };
		m_FirstParam = 9;
		m_HasRotation = false;
		if (isnew)
			return;

		ushort word = ovl.Read16 (offset);
		m_ObjectID = (ushort) (word & 0x1FF);
		m_Params[0] = (ushort) ((word >> 9) & 0xF);
		m_Params[1] = (ushort) (word >> 13);
		ReadPosition ();
	}

	public override MapObjectType GetObjType ()
	{
		return MapObjectType.SIMPLE;
	}

	public override void SaveChanges ()
	{
		m_Overlay.Write16 (m_Offset, (ushort) (m_ObjectID | m_Params[0] << 9 | m_Params[1] << 13));
		SavePosition ();
	}
}
