/*
 * Registers an event log source when constructed, then at commit copies the driver INF files
 * through install_drvr, precompiles configuration_monitoring.exe with ngen and creates a log
 * directory; uninstall asks ngen to remove that native image. Commit and Uninstall both read the
 * target folder from the install_location context parameter, which needs a trailing path separator
 * because file names are appended to it directly. The driver result and the ngen output go to the
 * Application event log through the shared event_log_obj, so initialize_event_source must run
 * before either writes.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Collections.Specialized;

namespace install
{
	[RunInstaller(true)]
	public class Installer1 : System.Configuration.Install.Installer
	{
		private const string event_log_source = "bms_config";
		private const string event_log_name = "Application";
		private System.ComponentModel.IContainer components = null;
		EventLog event_log_obj;
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		
		public Installer1()
		{
			InitializeComponent();
			// Setting up the source in the constructor ensures event_log_obj exists before Commit
			// or the ngen step writes to it.
			initialize_event_source();
		}

		public override void Install(IDictionary savedState)
		{
			base.Install(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			// With no saved state, nothing is undone and the base uninstall is skipped too.
			if(savedState == null)
			{
				return;
			}
			
			base.Uninstall(savedState);
			try
			{
				StringDictionary parameter_dictionary = Context.Parameters;
				String install_location = parameter_dictionary["install_location"];
				// Any failure while removing the native image is caught here, so Uninstall still
				// returns normally.
				optimize_install_uninstall(install_location, "uninstall \"");
			}
			catch(Exception exception_obj)
			{
			}
		}

		public override void Commit(IDictionary savedState)
		{
			base.Commit(savedState);

			StringDictionary parameter_dictionary = Context.Parameters;
			String install_location = parameter_dictionary["install_location"];
			//Installing ftdi driver
			EventLogEntryType log_entry_type;
			// The message and its Error or Information entry type are logged together; the ngen
			// and log directory steps still run when the driver copy failed.
			String driver_mess = install_drvr.install_driver(install_location, out log_entry_type);
			event_log_obj.WriteEntry(driver_mess, log_entry_type);
			//Optimizing install

			optimize_install_uninstall(install_location, "install \"");
			
			install_canusb(install_location);
			
			create_log_directory("c:\\BMS\\LOG");
		}

		public void create_log_directory(String path)
		{
			try
			{
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);
					
			}
			catch(Exception exception_obj)
			{
			}
		}
		
		public void initialize_event_source()
		{
			if(!EventLog.SourceExists(event_log_source))
			{
				EventLog.CreateEventSource(event_log_source, event_log_name);
			}
			event_log_obj = new EventLog();
			event_log_obj.Source = event_log_source;

		}
		
		
		void install_canusb(string install_location)
		{
		}

		void optimize_install_uninstall(String install_location, String command)
		{
			// Builds the path from the system folder's parent, e.g. C:\Windows\system32 gives
			// C:\Windows\Microsoft.NET\Framework\v2.0.50727\ngen.exe; nothing runs if this file or
			// the target exe is absent.
			String NGen = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + @"\..\Microsoft.NET\Framework\v2.0.50727\ngen.exe";
			if(File.Exists(NGen))
			{
				String command_file = install_location + "configuration_monitoring.exe";                
				if(File.Exists(command_file))
				{
					ProcessStartInfo psi = new ProcessStartInfo(NGen);
					try
					{
						// command already ends with an opening quote, so this gives e.g. install
						// "C:\App\configuration_monitoring.exe".
						psi.Arguments = command + command_file + "\"";
						psi.UseShellExecute = false;
						psi.CreateNoWindow = true;
						psi.RedirectStandardOutput = true;
						Process proc = Process.Start(psi);
						// Output is read to the end before WaitForExit so a full redirected pipe
						// cannot block the child process.
						String mess = proc.StandardOutput.ReadToEnd();
						proc.WaitForExit();
						event_log_obj.WriteEntry(mess, EventLogEntryType.Information);
					}
					catch(Exception exception_obj)
					{
					}
				}
			}
		}
	}
}
