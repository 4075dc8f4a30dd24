/// <summary>
/// Int-backed battery types numbered 1 to 4; no member is 0, so a default value matches no name.
/// </summary>
public enum _RT_BATTERY_TYPE : int
{
	U2712Rt = 4,
	U2412Rt = 3,
	U1_12RTL = 2,
	U112Rt = 1
}
