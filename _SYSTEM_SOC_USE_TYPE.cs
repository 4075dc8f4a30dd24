/// <summary>
/// Two ways to pick the system SOC; SOC_LOWEST is 0, so it is the default value.
/// </summary>
public enum _SYSTEM_SOC_USE_TYPE
{
	SOC_AVERAGE = 1,
	SOC_LOWEST = 0
}
