/// <summary>
/// Charge indicator modes numbered 0 to 3; NOT_USED is 0, so it is the default value.
/// </summary>
public enum _CHARGE_INDICATOR_TYPE
{
	VARYING_CURRENT = 3,
	CHARGE_COMPLETE = 2,
	CHARGE_COMPLETE_LATCHED = 1,
	NOT_USED = 0
}
