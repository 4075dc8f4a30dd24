/// <summary>
/// Bus speeds numbered 1 to 3, rising with the rate; 0 has no name.
/// </summary>
public enum _CAN_BUS_SPEED_TYPE
{
	K_BIT_500 = 3,
	K_BIT_250 = 2,
	K_BIT_125 = 1
}
