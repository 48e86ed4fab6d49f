using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Reflection;
using DalroTo.Common.Logging;

namespace DalroTo.DotPrint.MiroLin
{
    public class TopMostForm
    {
        // Dummy Form to get Top el in stack and position dialog correct.
        private static Form TopMostDummyForm = null;
        // The "app" icon, loaded on the first call and shared by every form.
        private static Icon mmcIcon = null;
        /// <summary>
        /// Each call builds a new top-most form with the "app" icon from the MiroLin resources, so
        /// dialogs owned by it show above other windows.
        /// </summary>
        public static Form get()
        {

            ResourceManager resources = new ResourceManager("DalroTo.DotPrint.MiroLin.MiroLin", Assembly.GetExecutingAssembly());

            if (mmcIcon == null)
            {
                mmcIcon = (Icon)resources.GetObject("app");
            }
            TopMostDummyForm = new Form();
            TopMostDummyForm.Icon = mmcIcon;
            TopMostDummyForm.TopMost = true;

            return TopMostDummyForm;
        }
    }
}
