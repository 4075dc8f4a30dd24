using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;

/// <summary>
/// The default value 0 selects SERIES_STRING_IN_PARALLEL.
/// </summary>
public enum _MODULE_INTERCONNECT_TYPE
{
	PARALLEL_STRING_IN_SERIES = 1,
	SERIES_STRING_IN_PARALLEL = 0
}
