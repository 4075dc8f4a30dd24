/// <summary>
/// Only 2 and 3 are named, so 0, 1 and a default value match no member.
/// </summary>
public enum _VMU_CONTROL_TYPE
{
	ACTIVE_MODE_VMU = 3,
	LISTEN_ONLY_VMU = 2
}
