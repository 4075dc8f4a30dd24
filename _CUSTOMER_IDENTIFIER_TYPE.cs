/// <summary>
/// UNINITIALIZED is -1, so a default zero value lands on the zero member, not on UNINITIALIZED.
/// </summary>
public enum _CUSTOMER_IDENTIFIER_TYPE
{
	CYRAZO = 1,
	VALENCE = 0,
	UNINITIALIZED = -1
}
