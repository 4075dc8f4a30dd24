/// <summary>
/// Two charger control modes; NO_CAN_CHARGER_CONTROL_BY_BMS is 0, so it is the default value.
/// </summary>
public enum _CHARGER_CONTROL_TYPE
{
	BRUSA_CHARGER_BY_BMS = 1,
	NO_CAN_CHARGER_CONTROL_BY_BMS = 0
}
