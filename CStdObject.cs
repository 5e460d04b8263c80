using System;

/// <summary>
/// A standard object, 16 bytes: +0 object ID (bits 0-8; bits 9-15 are kept), +2/+4/+6 X/Y/Z
/// (s16, thousandths), +8 Y rotation (s16, 65536 a turn), +0xA/+0xC/+0xE parameters 1-3.
/// </summary>
public class CStdObject : IPositionedObject
{
	private ushort m_KeptBits;

	public CStdObject (CNitroOverlay ovl, uint offset, byte layer, uint index, bool isnew)
		: base (ovl, offset, 0, layer, index)
	{
		m_Params = new ushort[3];
		m_ParamMax = new ushort[] { 0xFFFF, 0xFFFF, 0xFFFF };
		m_FirstParam = 11;
		m_HasRotation = true;
		if (isnew)
			return;

		ushort word = ovl.Read16 (offset);
		m_ObjectID = (ushort) (word & 0x1FF);
		m_KeptBits = (ushort) (word & 0xFE00);
		ReadPosition ();
		YRot = (short) ovl.Read16 (offset + 8)/4096f;
		for (uint i = 0; i < 3; i++)
			m_Params[i] = ovl.Read16 (offset + 0xA + i*2);
	}

	public override MapObjectType GetObjType ()
	{
		return MapObjectType.STANDARD;
	}

	public override void SaveChanges ()
	{
		m_Overlay.Write16 (m_Offset, (ushort) (m_KeptBits | m_ObjectID));
		SavePosition ();
		// YRot * 4096 rounds to 32768 just below 8: the cast wraps it to -32768, the same angle.
		m_Overlay.Write16 (m_Offset + 8, (ushort) (int) Math.Round (YRot*4096));
		for (uint i = 0; i < 3; i++)
			m_Overlay.Write16 (m_Offset + 0xA + i*2, m_Params[i]);
	}
}
