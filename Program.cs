using System;
using System.Text;
using System.Windows.Forms;

namespace ff3
{
	static class Program
	{
		/// <summary>
		/// Opens the window that the first argument names: trans (the default) or font.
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
			else
				Application.Run (new frmTrans ());
		}
	}
}
