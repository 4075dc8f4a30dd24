/// <summary>
/// Int-backed numbering of battery types from 1 to 8; no member is 0, so a default value matches no
/// name.
/// </summary>
public enum _BATTERY_TYPE : int
{
	E2_SERIES = 8,
	UEV_36V = 7,
	P4024Ep = 6,
	U2736Xp = 5,
	UEv18Xp = 4,
	U2712Xp = 3,
	U2412Xp = 2,
	U112Xp = 1
}
