/*
 * Serves only a window handle, from a form created on first read and never shown; apart from
 * Activate, every other member throws.
 */
using System;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for a Visual Studio window (EnvDTE.Window): the main window. Its handle is that of a hidden form, made when the handle is first
	/// asked for, so that dialogs can name the window as their owner.
	/// </summary>
	public class Window : EnvDTE.Window
	{
		private string caption;
		private System.Windows.Forms.Form form = null;

		public Window(string caption)
		{
			this.caption = caption;
		}

		public IntPtr HWnd
		{
			get
			{
				if (form == null)
				{
					form = new System.Windows.Forms.Form();
					form.Text = caption;
				}
				return form.Handle;
			}
		}

		/// <summary>
		/// Caption throws here, unlike EnvDTE, which gets and sets the window's title; the
		/// constructor's caption reaches only the hidden form's title.
		/// </summary>
		public string Caption { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		/// <summary>
		/// Brings the window to the front; there is nothing to bring here.
		/// </summary>
		public void Activate()
		{
		}

		public EnvDTE.Windows Collection { get { throw new NotImplementedException(); } }
		public bool Visible { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int Left { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int Top { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int Width { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int Height { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.vsWindowState WindowState { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.vsWindowType Type { get { throw new NotImplementedException(); } }
		public EnvDTE.LinkedWindows LinkedWindows { get { throw new NotImplementedException(); } }
		public EnvDTE.Window LinkedWindowFrame { get { throw new NotImplementedException(); } }
		public string Kind { get { throw new NotImplementedException(); } }
		public string ObjectKind { get { throw new NotImplementedException(); } }
		public object Object { get { throw new NotImplementedException(); } }
		object EnvDTE.Window.get_DocumentData(string bstrWhichData) { throw new NotImplementedException(); }
		public EnvDTE.ProjectItem ProjectItem { get { throw new NotImplementedException(); } }
		public EnvDTE.Project Project { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.Document Document { get { throw new NotImplementedException(); } }
		public object Selection { get { throw new NotImplementedException(); } }
		public bool Linkable { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool IsFloating { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public bool AutoHides { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.ContextAttributes ContextAttributes { get { throw new NotImplementedException(); } }
		public void SetFocus() { throw new NotImplementedException(); }
		public void SetKind(EnvDTE.vsWindowType eKind) { throw new NotImplementedException(); }
		public void Detach() { throw new NotImplementedException(); }
		public void Attach(IntPtr lWindowHandle) { throw new NotImplementedException(); }
		public void Close(EnvDTE.vsSaveChanges SaveChanges) { throw new NotImplementedException(); }
		public void SetSelectionContainer(ref object[] Objects) { throw new NotImplementedException(); }
		public void SetTabPicture(object Picture) { throw new NotImplementedException(); }
	}
}
