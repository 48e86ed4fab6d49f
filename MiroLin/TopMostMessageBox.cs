/*
 * Shows a standard MessageBox owned by a temporary top-most form so that the box appears above
 * other windows. Each overload gets the owner from GenerateTopMostTemporaryParent, shows the box,
 * closes the owner, and returns the button pressed. The shorter overloads default to an OK button
 * and an Information icon, and the one-argument overload uses an empty title.
 */
using System;
using System.Windows.Forms;

namespace DalroTo.DotPrint.MiroLin
{
    partial class TopMostMessageBox
    {
        public static DialogResult Show(string message, string title,
            MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The owner is closed only after MessageBox.Show returns, so it stays alive while the
            // box is open.
            IWin32Window topmostTemporaryParent = GenerateTopMostTemporaryParent();
            DialogResult diareturn = MessageBox.Show(topmostTemporaryParent,
                message, title, buttons, icon);
            ((Form)topmostTemporaryParent).Close();
            return diareturn;
        }

        /// <summary>
        /// The DialogResult is returned typed as Enum, so callers must cast it back to DialogResult
        /// to compare it.
        /// </summary>
        public static Enum Show(string message, string title)
        {
            IWin32Window topmostTemporaryParent = GenerateTopMostTemporaryParent();
            DialogResult diareturn = MessageBox.Show(topmostTemporaryParent,
            message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            ((Form)topmostTemporaryParent).Close();
            return diareturn;
        }

        public static Enum Show(string message)
        {
            string title = string.Empty;
            IWin32Window topmostTemporaryParent = GenerateTopMostTemporaryParent();
            DialogResult diareturn = MessageBox.Show(topmostTemporaryParent,
                message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            ((Form)topmostTemporaryParent).Close();
            return diareturn;
        }

        /// <summary>
        /// The temporary top-most owner; the caller closes it.
        /// </summary>
        internal static IWin32Window GenerateTopMostTemporaryParent()
        {
            // The Show overloads cast this to Form and close it, so TopMostForm.get() must return
            // a Form.
            return TopMostForm.get();
        }
    }

}
