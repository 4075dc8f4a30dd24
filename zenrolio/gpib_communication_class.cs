/*
 * Drives two GPIB instruments, an electronic load and a programmable power supply, through the
 * NI-488.2 Board API. open_chroma or open_power_supply first rebuilds the board object, scans the
 * bus and stores each instrument's index in gpib_devices_collection. Every later call addresses an
 * instrument through that index. Each setting method writes a command, waits
 * delay_cmd_to_gpib_devices milliseconds, queries the setting back and throws if the answer
 * differs. Failures surface as plain Exception objects whose message names the step.
 */
using System;
using System.Linq;
using System.Threading;
using NationalInstruments.NI4882;
namespace zenrolio
{
    public class gpib_communication_class
    {
        /// <summary>
        /// Null until open() runs, and close() sets it back to null. The command methods need it
        /// non-null, so an open_* call comes first.
        /// </summary>
        public NationalInstruments.NI4882.Board gpib_obj;
        public NationalInstruments.NI4882.AddressCollection gpib_devices_collection;
        /// <summary>
        /// Index of the load in gpib_devices_collection, meaningful only when chroma_found is true
        /// after the last scan. power_supply_idx works the same way and starts at 0.
        /// </summary>
        public int chroma_idx;
        public byte chroma_63203_primary_address;
        public Boolean chroma_found;
        public String chroma_name;
        public string chroma_mode;
        public byte power_supply_primary_address;
        public int power_supply_idx;
        public Boolean power_supply_found;
        public String power_supply_name;
        int expected_count;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep after writes, giving the instrument time before the
        /// next command or read.
        /// </summary>
        int delay_cmd_to_gpib_devices;
        /// <summary>
        /// Trimmed from both ends of replies before they are compared.
        /// </summary>
        char[] spaces = { ' ', '\n' };
        /// <summary>
        /// expected_count is 2, the electronic load and the power supply: open() accepts exactly
        /// those two listeners on the bus.
        /// </summary>
        public gpib_communication_class(byte chroma_address,byte power_supply_address,int delay_cmd_to_gpib_devices)
        {
            this.chroma_63203_primary_address = chroma_address;
            this.power_supply_primary_address = power_supply_address;
            this.expected_count = 2;
            this.chroma_idx = 0;
            this.chroma_found = false;
            this.gpib_obj = null;
            this.delay_cmd_to_gpib_devices = delay_cmd_to_gpib_devices;

        }
        /// <summary>
        /// Closes only while a board is still held, since close() on a null board throws.
        /// </summary>
        ~gpib_communication_class()
        {
            if (gpib_obj != null)
            {
                this.close();
            }
        }
        public void send_gpib_cmd(Address gpib_add, string cmd_string)
        {
            gpib_obj.Write(gpib_add,cmd_string);
        }
        public string read_gpib_response(Address gpib_add)
        {
            return gpib_obj.ReadString(gpib_add);
        }
        public void open_chroma()
        {
            this.open();
            // open() clears the found flags before its scan, so only a load found by this scan
            // passes.
            if (chroma_found == false)
            {
                throw new Exception("expected Chroma device with primary address : "+this.chroma_63203_primary_address.ToString()+"\r\nbut not found on the gpib bus ");
            }
            // The identity query is read straight after the write, without the delay used by the
            // setting methods.
            this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx],"*IDN?");
            this.chroma_name = this.read_gpib_response(this.gpib_devices_collection[this.chroma_idx]);
            this.turn_loader_on_off("OFF");
        }
        /// <summary>
        /// Same checks as open_chroma, for the supply. Calling both scans the bus twice and the
        /// second call replaces the board, but each scan refreshes both indices.
        /// </summary>
        public void open_power_supply()
        {
            this.open();
            if (power_supply_found == false)
            {
                throw new Exception("expected Power Supply device with primary address : " + this.power_supply_primary_address.ToString() + "\r\nbut not found on the gpib bus ");
            }
            this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "*IDN?");
            this.power_supply_name = this.read_gpib_response(this.gpib_devices_collection[this.power_supply_idx]);
            // The reset also programs 0.0 V and 0.0 A and checks the measured current, so opening
            // fails unless the supply settles near zero output current.
            this.power_supply_reset();
        }
        /// <summary>
        /// Requires exactly expected_count listeners before matching addresses; if both configured
        /// addresses are equal, both indices point at the same device. Any failure, the count check
        /// included, is rethrown as a new Exception holding only the message, e.g. "initializing
        /// gpib: expected devices:2  found: 1". The original exception type and stack are not kept.
        /// </summary>
        private void open()
        {
            try
            {
                this.chroma_found = false;
                this.power_supply_found = false;
                // A new Board is created on every open, and the previous one is disposed first.
                if (gpib_obj != null)
                    gpib_obj.Dispose();
                gpib_obj = new NationalInstruments.NI4882.Board();
                // Interface clear is sent before the scan so the bus starts from its reset state.
                gpib_obj.SendInterfaceClear();
                gpib_devices_collection = gpib_obj.FindListeners();
                if (gpib_devices_collection.Count != expected_count)
                {
                    throw new Exception("expected devices:"+expected_count.ToString()+"  found: "+gpib_devices_collection.Count.ToString());
                }
                for (int i = 0; i < expected_count; i++)
                {
                    if (this.chroma_63203_primary_address == gpib_devices_collection[i].PrimaryAddress)
                    {
                        this.chroma_idx = i;
                        this.chroma_found = true;
                    }
                    if (this.power_supply_primary_address == gpib_devices_collection[i].PrimaryAddress)
                    {
                        this.power_supply_idx = i;
                        this.power_supply_found = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("initializing gpib: "+ex.Message);
            }
        }
        public void close()
        {
            try
            {
                // With no board held this throws NullReferenceException, which comes out as
                // "disposing gpio ..."; a second close() in a row does that.
                gpib_obj.Dispose();
                gpib_obj = null;
            }
            catch (Exception ex)
            {
                throw new Exception("disposing gpio " + ex.Message);
            }
        }
        /// <summary>
        /// Sets constant-current mode, writes the same value to both static levels L1 and L2, and
        /// checks the mode reply and each level by exact text. LOAD ON is sent only after all three
        /// checks pass. Errors are prefixed, e.g. "problem setting current : Couldn't set mode to
        /// -- CCH".
        /// </summary>
        public void constant_current_load(string load_current)
        {
            try
            {
                // set the mode 
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "MODE CCH");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "MODE?");
                this.chroma_mode = this.read_gpib_response(this.gpib_devices_collection[chroma_idx]);
                this.chroma_mode = this.chroma_mode.Trim(spaces);
                // The load answers the mode query with a number, and "1" is the only answer
                // accepted here as constant-current.
                if (String.Compare("1", this.chroma_mode) != 0)
                {
                    throw new Exception("Couldn't set mode to -- CCH");
                }

                //ser current A setting 
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "CURR:STAT A");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                // The readback must match load_current as an exact string, so the caller has to
                // format the value as the load echoes it. For example, "2" fails if the load
                // answers "2.00".
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "CURR:STAT:L1 " + load_current);
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "CURR:STAT:L1?");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                string temp_str = this.read_gpib_response(this.gpib_devices_collection[this.chroma_idx]);
                temp_str = temp_str.Trim(spaces);
                if (String.Compare(temp_str,load_current) != 0)
                {
                    throw new Exception("Couldn't set load current value"+temp_str);
                }
                // set current B setting 
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "CURR:STAT:L2 " + load_current);
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "CURR:STAT:L2?");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                temp_str = this.read_gpib_response(this.gpib_devices_collection[this.chroma_idx]);
                temp_str = temp_str.Trim(spaces);
                if (String.Compare(temp_str, load_current) != 0)
                {
                    throw new Exception("Couldn't set load current value" + temp_str);
                }

                // turn the loader on
                this.turn_loader_on_off("ON");
            }
            catch (Exception ex)
            {
                throw new Exception("problem setting current : " + ex.Message);
            }
            
        }
        /// <summary>
        /// Unlike the load, readbacks here are parsed to decimal and compared by value, so "5" and
        /// "5.000" match. Convert.ToDecimal uses the current culture and throws on text it cannot
        /// parse, and the catch rewraps that with "problem setting charge current : ". Voltage is
        /// set and verified before current.
        /// </summary>
        public void power_supply_current_charge(string charge_current,string charge_voltage)
        {
            try
            {
                // set the voltage
                decimal charge_voltage_desired = Convert.ToDecimal(charge_voltage);
                this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "SOUR:VOLT " + charge_voltage);
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "SOUR:VOLT?");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                string read_str = this.read_gpib_response(this.gpib_devices_collection[this.power_supply_idx]);
                read_str.Trim(this.spaces);
                decimal charge_voltage_read = Convert.ToDecimal(read_str);
                if (charge_voltage_read != charge_voltage_desired)   
                {
                    throw new Exception("Couldn't set charge voltage " + read_str);
                }
                // set the current
                decimal charge_current_desired = Convert.ToDecimal(charge_current);
                this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "SOUR:CURR " + charge_current);
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "SOUR:CURR?");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                read_str = this.read_gpib_response(this.gpib_devices_collection[this.power_supply_idx]);
                read_str.Trim(this.spaces);
                decimal   charge_current_read = Convert.ToDecimal(read_str);
                if (charge_current_read != charge_current_desired)
                {
                    throw new Exception("Couldn't set charge current " + read_str);
                }
                // Five delays in a row let the output settle before the current is measured.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(this.delay_cmd_to_gpib_devices);
                }
                this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "MEAS:CURR?");
                Thread.Sleep(this.delay_cmd_to_gpib_devices);
                read_str = this.read_gpib_response(this.gpib_devices_collection[this.power_supply_idx]);
                read_str.Trim(this.spaces);
                charge_current_read = Convert.ToDecimal(read_str);
                // Passes when the measured current is within 0.1 of the requested value in the
                // instrument's units. Asking 2.0 and measuring 1.85 gives 0.15 × 10 = 1.5 > 1 and
                // throws; measuring 1.95 gives 0.5 and passes.
                decimal diff_current = Math.Abs(charge_current_read - charge_current_desired);
                diff_current *= 10; // *0.10  = 10% 
                if (diff_current >  1)   
                {
                    throw new Exception("Measured current "+read_str+"different from charge current "+charge_current);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("problem setting charge current : " + ex.Message);
            }
            
        }

        /// <summary>
        /// *RST, then SYST:ERR?. The reply is split at commas and its first field must be "0", the
        /// SCPI code for an empty error queue; any other code throws.
        /// </summary>
        public void power_supply_reset()
        {
            this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx], "*RST");
            Thread.Sleep(this.delay_cmd_to_gpib_devices);
            this.send_gpib_cmd(this.gpib_devices_collection[this.power_supply_idx],"SYST:ERR?");
            Thread.Sleep(this.delay_cmd_to_gpib_devices);
            string response_str = this.read_gpib_response(this.gpib_devices_collection[this.power_supply_idx]);
            string[] words = response_str.Split(',');
            words[0] = words[0].Trim(this.spaces);
            if (String.Compare(words[0], "0") != 0)
            {
                throw new Exception("Couldn't reset power supply " + response_str);
            }
            // Leaves the output programmed to 0.0 V and 0.0 A. Through
            // power_supply_current_charge, it also requires the measured current to be within 0.1
            // of zero.
            this.power_supply_current_charge("0.0", "0.0");
        }
        #region helper_functions
        /// <summary>
        /// Only the exact, case-sensitive text "ON" expects the readback "1". Any other argument,
        /// "OFF" included, is sent as given and expects "0"; for example "on" sends "LOAD on" and
        /// then requires "0".
        /// </summary>
        public void turn_loader_on_off(string on_off)
        {
            this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "LOAD " + on_off);
            Thread.Sleep(this.delay_cmd_to_gpib_devices);
            this.send_gpib_cmd(this.gpib_devices_collection[this.chroma_idx], "LOAD?");
            Thread.Sleep(this.delay_cmd_to_gpib_devices);
            string temp_str = this.read_gpib_response(this.gpib_devices_collection[this.chroma_idx]);
            temp_str = temp_str.Trim(spaces);
            string reference_str = "ON";
            if (String.Compare(reference_str, on_off) == 0)
            {
                if (String.Compare(temp_str, "1") != 0)
                {
                    throw new Exception("Couldn't turn the loader on" + temp_str);
                }

            }
            else
            {
                if (String.Compare(temp_str, "0") != 0)
                {
                    throw new Exception("Couldn't turn the loader off" + temp_str);
                }

            }
        }
        #endregion
    }
}
