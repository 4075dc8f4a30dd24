/// <summary>
/// Where a configuration came from; NONE is 0, so it is the default value.
/// </summary>
public enum _CONFIG_STATE
{
	FROM_FILE = 2,
	FROM_BMS = 1,
	NONE = 0
}
