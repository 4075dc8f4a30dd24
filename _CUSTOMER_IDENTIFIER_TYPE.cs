using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Windows.Forms;

/// <summary>
/// UNINITIALIZED is -1 because 0 is already taken by a real customer.
/// </summary>
public enum _CUSTOMER_IDENTIFIER_TYPE
{
	CYRAZO = 1,
	VALENCE = 0,
	UNINITIALIZED = -1
}
