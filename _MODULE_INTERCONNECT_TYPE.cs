/// <summary>
/// Two module layouts; SERIES_STRING_IN_PARALLEL is 0, so it is the default value.
/// </summary>
public enum _MODULE_INTERCONNECT_TYPE
{
	PARALLEL_STRING_IN_SERIES = 1,
	SERIES_STRING_IN_PARALLEL = 0
}
