using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;

/// <summary>
/// No member has value 0, so a default value names no controller.
/// </summary>
public enum _BMS_TYPE
{
	UBmsXpShv = 3,
	UBmsXpHv = 2,
	UBmsXpLv = 1
}
