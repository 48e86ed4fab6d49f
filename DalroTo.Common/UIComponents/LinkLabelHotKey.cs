/*
 * A link label whose access key fires the first link's click as though the user had clicked it. It
 * can also show an alternate cursor in place of the cursor it held when it was constructed.
 * Setting AlternateCursor to null puts that original cursor back. Any other value is applied at
 * once and applied again on every mouse move.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	internal class LinkLabelHotKey : LinkLabel
	{
		protected Cursor labelCursor;

		protected Cursor alternateCursor;

		public Cursor AlternateCursor
		{
			get
			{
				return alternateCursor;
			}
			set
			{
				alternateCursor = value;
				if (value == null)
				{
					base.OverrideCursor = labelCursor;
				}
				else
				{
					base.OverrideCursor = alternateCursor;
				}
			}
		}

		public LinkLabelHotKey()
		{
			bool initSuccess = false;
			try
			{
				base.UseMnemonic = true;
				base.LinkBehavior = LinkBehavior.HoverUnderline;
				alternateCursor = null;
				labelCursor = base.Cursor;
				initSuccess = true;
			}
			finally
			{
				if (!initSuccess)
				{
					Dispose(disposing: true);
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected override bool ProcessMnemonic([MarshalAs(UnmanagedType.U2)] char charCode)
		{
			if (base.CanSelect && Control.IsMnemonic(charCode, base.Text))
			{
				// A precondition is that Links holds at least one link, because the click event is
				// always raised for Links[0].
				OnLinkClicked(new LinkLabelLinkClickedEventArgs(base.Links[0]));
				return true;
			}
			return false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (alternateCursor != null)
			{
				base.OverrideCursor = alternateCursor;
			}
		}
	}
}
