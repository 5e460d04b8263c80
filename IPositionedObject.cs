using System;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// The kinds of the level's object tables: the kind code in the low 5 bits of a table entry's
/// first byte.
/// </summary>
public enum MapObjectType
{
	STANDARD = 0,
	ENTRANCE = 1,
	SIMPLE = 5
}

/// <summary>
/// An object of the level, read from its record in the level overlay. m_UniqueID is its category
/// (bits 28-31), star layer (bits 24-27) and index in its layer's list (bits 0-23); the editor
/// finds objects and their cubes by it. Positions are in the editor's units (record value / 1000)
/// and YRot in sixteenths of a turn (4 = 90 degrees), kept in [-8, 8).
/// The edit panel is the one EditorMainForm.SetupObjEditPanel builds: labels at even indices, the
/// editors at the odd index after (1 ID, 3/5/7 X/Y/Z, then the Y rotation at 9 when the kind has
/// one, then the parameters).
/// </summary>
public abstract class IPositionedObject
{
	public uint m_UniqueID;
	public float XPos, YPos, ZPos, YRot;

	protected CNitroOverlay m_Overlay;
	protected uint m_Offset;
	protected ushort m_ObjectID;
	protected ushort[] m_Params;
	// Largest value of each parameter (its bit field), panel index of parameter 1's text box.
	protected ushort[] m_ParamMax;
	protected int m_FirstParam;
	protected bool m_HasRotation;
	// Set while FillEditPanel fills the controls: the change events it fires come back through
	// UpdateFromEditPanel and must not change the object.
	private bool m_Filling;

	protected IPositionedObject (CNitroOverlay ovl, uint offset, uint category, byte layer, uint index)
	{
		m_Overlay = ovl;
		m_Offset = offset;
		m_UniqueID = category << 28 | (uint) layer << 24 | (index & 0xFFFFFF);
	}

	public abstract MapObjectType GetObjType ();

	public abstract void SaveChanges ();

	public string GetDesc ()
	{
		return String.Format ("{0:X4} - {1}", m_ObjectID, m_Overlay.m_ROM.GetObjectName (m_ObjectID));
	}

	/// <summary>
	/// index 0 fills every field; index 1 only position and rotation (after a drag). A value out
	/// of a box's range is shown clamped to it; the object keeps its own value.
	/// </summary>
	public void FillEditPanel (TableLayoutPanel panel, int index)
	{
		m_Filling = true;
		try
		{
			if (index == 0)
			{
				((ComboBox) panel.Controls[1]).SelectedIndex = m_ObjectID;
				for (int i = 0; i < m_Params.Length; i++)
					panel.Controls[m_FirstParam + i*2].Text = m_Params[i].ToString (m_ParamMax[i] > 0xF ? "X4" : "X");
			}
			Show (panel, 3, XPos);
			Show (panel, 5, YPos);
			Show (panel, 7, ZPos);
			if (m_HasRotation)
				Show (panel, 9, YRot*22.5f);
		}
		finally
		{
			m_Filling = false;
		}
	}

	static void Show (TableLayoutPanel panel, int index, float value)
	{
		NumericUpDown box = (NumericUpDown) panel.Controls[index];
		box.Value = Math.Max (box.Minimum, Math.Min (box.Maximum, (decimal) value));
	}

	/// <summary>
	/// Takes the one field at index. A parameter text that is not hex or does not fit the
	/// parameter's bits is ignored.
	/// </summary>
	public void UpdateFromEditPanel (TableLayoutPanel panel, int index)
	{
		if (m_Filling)
			return;
		Control ctl = panel.Controls[index];
		if (index == 1)
		{
			if (((ComboBox) ctl).SelectedIndex >= 0)
				m_ObjectID = (ushort) ((ComboBox) ctl).SelectedIndex;
		}
		else if (index == 3)
			XPos = (float) ((NumericUpDown) ctl).Value;
		else if (index == 5)
			YPos = (float) ((NumericUpDown) ctl).Value;
		else if (index == 7)
			ZPos = (float) ((NumericUpDown) ctl).Value;
		else if (index == 9 && m_HasRotation)
			YRot = (float) (((NumericUpDown) ctl).Value/22.5m);
		else if (index >= m_FirstParam)
		{
			int param = (index - m_FirstParam)/2;
			ushort value;
			if (ushort.TryParse (ctl.Text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) &&
			    value <= m_ParamMax[param])
				m_Params[param] = value;
		}
	}

	/// <summary>
	/// Both kinds keep X, Y and Z at +2, +4 and +6 of their record, in signed thousandths.
	/// </summary>
	protected void ReadPosition ()
	{
		XPos = (short) m_Overlay.Read16 (m_Offset + 2)/1000f;
		YPos = (short) m_Overlay.Read16 (m_Offset + 4)/1000f;
		ZPos = (short) m_Overlay.Read16 (m_Offset + 6)/1000f;
	}

	protected void SavePosition ()
	{
		m_Overlay.Write16 (m_Offset + 2, ToS16 (XPos, 1000));
		m_Overlay.Write16 (m_Offset + 4, ToS16 (YPos, 1000));
		m_Overlay.Write16 (m_Offset + 6, ToS16 (ZPos, 1000));
	}

	/// <summary>
	/// A value in the record's signed 16-bit units, clamped to that range.
	/// </summary>
	protected static ushort ToS16 (float value, float scale)
	{
		return (ushort) (short) Math.Max (-32768, Math.Min (32767, Math.Round (value*scale)));
	}
}
