using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Drives the windows as a person would: calls their own handlers and closes the modal windows
/// that they open.
/// </summary>
static class Ui
{
	const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

	/// <summary>
	/// Calls a member (handler or method) of the window by name.
	/// </summary>
	public static object Call (object target, string method, params object[] args)
	{
		MethodInfo m = target.GetType ().GetMethods (All).First (x => x.Name == method && x.GetParameters ().Length == args.Length);
		try { return m.Invoke (target, args); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}

	/// <summary>
	/// A handler with the usual (sender, EventArgs) pair.
	/// </summary>
	public static void Click (object target, string handler)
	{
		Call (target, handler, null, EventArgs.Empty);
	}

	/// <summary>
	/// A field or property of the window by name, looked up along its base classes.
	/// </summary>
	public static T Get<T> (object target, string name)
	{
		for (Type t = target.GetType (); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField (name, All | BindingFlags.DeclaredOnly);
			if (f != null)
				return (T) f.GetValue (target);
			PropertyInfo p = t.GetProperty (name, All | BindingFlags.DeclaredOnly);
			if (p != null)
				return (T) p.GetValue (target);
		}
		throw new MissingMemberException (target.GetType ().Name, name);
	}

	/// <summary>
	/// Types a file name into Mono's file dialog and presses its Open or Save button.
	/// </summary>
	public static void Choose (FileDialog dialog, string file)
	{
		Get<ComboBox> (dialog, "fileNameComboBox").Text = file;
		Get<Button> (dialog, "openSaveButton").PerformClick ();
	}

	/// <summary>
	/// Runs act; every modal window that opens meanwhile is handed to answer (when given) and
	/// closed. Returns the text of each: a message box's message, else the window's title.
	/// </summary>
	public static List<string> Modal (Action act, Action<Form> answer = null)
	{
		var seen = new List<string> ();
		var before = Application.OpenForms.Cast<Form> ().ToList ();
		var timer = new Timer { Interval = 100 };
		timer.Tick += (s, e) => {
			foreach (Form f in Application.OpenForms.Cast<Form> ().Except (before).ToList ())
			{
				if (!f.Visible)
					continue;
				FieldInfo text = f.GetType ().GetField ("msgbox_text", All);
				seen.Add (text != null ? (string) text.GetValue (f) : f.Text);
				if (answer != null)
					answer (f);
				f.Close ();
			}
		};
		timer.Start ();
		try { act (); }
		finally { timer.Stop (); timer.Dispose (); }
		return seen;
	}
}
