/// <summary>
/// BMS types numbered 1 to 3; no member is 0, so a default value has no name.
/// </summary>
public enum _BMS_TYPE
{
	UBmsXpShv = 3,
	UBmsXpHv = 2,
	UBmsXpLv = 1
}
