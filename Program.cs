using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using sm64ds_editor;

namespace ff3
{
	static class Program
	{
		/// <summary>
		/// Opens the window that the first argument names: trans (the default), font, or
		/// level &lt;rom file&gt; &lt;level id&gt;.
		/// </summary>
		[STAThread]
		static void Main (string[] args)
		{
			// frmTrans decodes its texts with code page 10001, which Mono lacks.
			Encoding.RegisterProvider (CodePagesEncodingProvider.Instance);
			Application.EnableVisualStyles ();
			string window = args.Length > 0 ? args[0] : "trans";
			if (window == "font")
				Application.Run (new frmEditFont ());
			else if (window == "level")
			{
				var editors = new List<EditorMainForm> ();
				editors.Add (new EditorMainForm (editors, new CNitroROM (args[1]), int.Parse (args[2])));
				Application.Run (editors[0]);
			}
			else
				Application.Run (new frmTrans ());
		}
	}
}
