/// <summary>
/// States numbered 1 to 4; no member is 0, so a default value matches no name.
/// </summary>
public enum _BMS_STATE
{
	UNKNOWN = 4,
	ALARM = 3,
	WARNING = 2,
	NORMAL = 1
}
