using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;

/// <summary>
/// Values start at 2; 0 and 1 match no member.
/// </summary>
public enum _VMU_CONTROL_TYPE
{
	ACTIVE_MODE_VMU = 3,
	LISTEN_ONLY_VMU = 2
}
