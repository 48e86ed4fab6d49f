#region Using directives

using System.Management;
using System.Windows.Forms;
using System.DirectoryServices;
using ITCtrl = Microsoft.ManagementConsole;

using Dalroto.DotPrint.TPConnectMMC;

#endregion

namespace Dalroto.DotPrint.TPConnectMMC
{
}
