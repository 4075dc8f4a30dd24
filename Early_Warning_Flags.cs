/*
 * Bit flags, one bit per warning, so several combine; for example, Cell_OV with Cell_OT gives 6,
 * and None is 0.
 */
using System;

[Flags]
public enum Early_Warning_Flags : int
{
	LowSoc = 32,
	Cell_UT = 16,
	PcbaOt = 8,
	Cell_OT = 4,
	Cell_OV = 2,
	Cell_UV = 1,
	None = 0
}
