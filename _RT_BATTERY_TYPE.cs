using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;

/// <summary>
/// No member has value 0, so a default value names no battery type.
/// </summary>
public enum _RT_BATTERY_TYPE : int
{
	U2712Rt = 4,
	U2412Rt = 3,
	U1_12RTL = 2,
	U112Rt = 1
}
