/*
 * Copies the two FTDI driver INF files from a folder into the system INF store through the native
 * SetupCopyOEMInf call, stopping at the first failure and returning a text report together with
 * the matching event log entry type.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
	public class install_drvr
	{
		[DllImport("setupapi.dll", EntryPoint="SetupCopyOEMInf")]
		public static extern bool SetupCopyOEMInf(string SourceInfFileName, string OEMSourceMediaLocation, uint OEMSourceMediaType, uint CopyStyle, string DestinationInfFileName, int DestinationInfFileNameSize, ref int RequiredSize, string DestinationInfFileNameComponent);		

		public static String install_driver(String location, out EventLogEntryType log_entry_type)
		{
			int RequiredSize = 0;
			
			// location must end with a separator; the destination buffer is null with size 0, so
			// no copied INF name comes back.
			bool result = SetupCopyOEMInf(location + "ftdibus.inf",null,1, 0x00010000, null,0,ref RequiredSize,null);
			String result_mess = "result ftdibus =" + result.ToString();
			result_mess += "\r\n";
			if(!result)
			{
				log_entry_type = EventLogEntryType.Error;
				return result_mess;
			}
			result = SetupCopyOEMInf(location + "ftdiport.inf",null,1, 0x00010000, null,0,ref RequiredSize,null);
			result_mess += "result ftdiport =" + result.ToString();
			result_mess += "\r\n";
			if(!result)
			{
				log_entry_type = EventLogEntryType.Error;
				return result_mess;
			}
			log_entry_type = EventLogEntryType.Information;
			return result_mess;
		}
	}
