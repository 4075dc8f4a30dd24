/*
 * Drives a label printer through Windows WMI and a batch script. printer_exists checks that an
 * installed printer's name contains the configured text. read_file loads label commands.
 * print_label writes a one-line command file with the part number, runs print_label.bat and waits.
 * append_print_record then writes the serial and part number to a per-order file. read_file must
 * run before print_label, and append_print_record relies on part_number_to_print, which
 * print_label clears at its start and sets only at its end.
 */
namespace monitoring_configuration
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Threading;
    using System.Management;

    internal class zebra_printer
    {
        /// <summary>
        /// Filled by read_file; print_label uses only its first line.
        /// </summary>
        public string[] epl_code;               // the code in EPL language to printer
        private string printer_name;            // the printer name on the USB
        public uint printer_check_queue_time;   // the time given to the printer for printing
        private string part_number_to_print;    // the part number printed on label     
        private string orders_output_dir;      // the directory containing oders

        /// <summary>
        /// The name is trimmed so padding does not break the substring matches below; the queue
        /// time is used as milliseconds.
        /// </summary>
        public zebra_printer(string printer_name, uint printer_check_queue_time, string orders_output_directory)
        {
            this.printer_name = printer_name.Trim();
            this.printer_check_queue_time = printer_check_queue_time;
            this.orders_output_dir = orders_output_directory;
        }

        ~zebra_printer()
        {


        }

        public void close()
        {
           
        }

        // this function will check if the printer exists, if not will throw an exception. 
        public void printer_exists()
        {
            try
            {
                ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_Printer");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(oq);
                ManagementObjectCollection objCol = mos.Get();

                foreach (ManagementObject printer in objCol)
                {
                    string tmp_string = printer["Name"].ToString().Trim();
                    // The match is by substring and returns on the first hit, so the configured
                    // text "Label" accepts a printer named "Label Printer 2".
                    if (tmp_string.Contains(printer_name)) return;
                }
            }
            catch(Exception err)
            {
                throw err;
            }

            // Reached when no installed printer name contains the configured text, including when
            // none are installed.
            throw new Exception("No printer found that contains name " + printer_name);

        }
        public void read_file(String file_name)
        {
            // Read a text file line by line.
            epl_code = System.IO.File.ReadAllLines(file_name);
        }

        public Boolean printer_queue_has_document()
        {
            try
            {
                ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_PrintJob");
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(oq))
                using (ManagementObjectCollection objCol = mos.Get())
                {
                    foreach (ManagementObject job in objCol)
                    {
                        string tmp_string = job["Name"].ToString().Trim();
                        // Any print job whose Name contains the configured printer name counts as
                        // pending.
                        if (tmp_string.Contains(printer_name)) return true;
                    }
                }

            }
            catch (Exception)
            {
                // A failed query reports a busy queue, so a polling caller keeps waiting rather
                // than printing.
                return true;  // assume the worst              
            }

            return false;
        }
        public void print_label(string part_number)
        {
             
            // Cleared first so a record appended during or after a failed print has an empty part
            // field, not the previous label's part number.
            part_number_to_print = null;

            // create the file
            using (var sw = new StreamWriter("partnumber.txt"))
            {
                // Appends the quoted part number to the first label line; for part 123 it ends in
                // "123". It throws if read_file has not run.
                sw.WriteLine(epl_code[0] + "\"" + part_number + "\"");
                sw.Close();

            }


            // print the part number
            using (Process p = new Process())
            {
                p.StartInfo.CreateNoWindow = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = @"print_label.bat";
                p.Start();
                // Waits up to the queue time for the script and then sleeps that long again, so
                // each call takes at least that time and up to about twice it.
                p.WaitForExit((int)printer_check_queue_time);
            }
            Thread.Sleep((int)printer_check_queue_time);
            part_number_to_print = part_number;

        }



        public void append_print_record(string serial_no, string order_no)
        {
            // open the file
            string dir_name = Path.Combine(orders_output_dir, order_no);
            if (!Directory.Exists(dir_name))
            {
                  Directory.CreateDirectory(dir_name);
            }
            
            // The record path is the output directory, then the order number folder, then a file
            // named order number underscore timestamp.
            string filename = Path.Combine(dir_name, order_no);

            string dt;
            // The UTC time is formatted with the current culture. Slashes and colons are replaced
            // because Windows file names cannot contain them; spaces are kept.
            DateTime time_now = DateTime.UtcNow;
            dt = time_now.ToString();
            dt = dt.Replace("/", "_");           
            dt = dt.Replace(":", "_");

            filename = filename + "_"+dt;


            // appended, so a second record of the order within the same second keeps the first
            using (StreamWriter sw = new StreamWriter(filename, true))
            {                 
                // Writes one line holding the serial, the part number and the timestamp, each
                // quoted and comma separated.
                sw.WriteLine("\"" +
                           serial_no + "\",\"" +
                           part_number_to_print + "\",\"" +
                           dt + "\"");
                sw.Flush();
            }
            


        }
    }


}
