using System;
using System.Threading;
using System.Windows.Forms;
using zenrolio;

namespace monitoring_configuration
{
    /// <summary>
    /// The BMS menu: read and write the configuration of a BMS over the serial link
    /// (bms_modbus_class), and cancel a running transfer. The Settings menu sets the user settings
    /// that the user grid does not show.
    /// </summary>
    public partial class main_form_class
    {
        public const int BMS_BAUD_RATE = 115200;
        /// <summary>How long the BMS has to finish a read or a write, in msec.</summary>
        public int bms_config_timeout = 20000;
        /// <summary>Set when no BMS transfer is running.</summary>
        public readonly ManualResetEvent bms_job_done = new ManualResetEvent(true);
        bms_modbus_class bms_modbus;

        void build_bms_menu()
        {
            ToolStripMenuItem bms_menu = new ToolStripMenuItem("&BMS");
            bms_menu.DropDownItems.Add("&Read Configuration from BMS", null, delegate { start_bms_read(); });
            bms_menu.DropDownItems.Add("&Write Configuration to BMS", null, delegate { start_bms_write(); });
            bms_menu.DropDownItems.Add("&Cancel", null, delegate { cancel_bms_transfer(); });
            menu_strip.Items.Add(bms_menu);

            ToolStripMenuItem settings_menu = new ToolStripMenuItem("&Settings");
            settings_menu.DropDownItems.Add("Only Use &COM Port...", null, delegate
            {
                string port = ask_text("Serial port", "Port name, or no to use every port found:", false);
                if (port != null)
                {
                    user_view.only_use_com_port = port.Trim();
                    log("Only use COM port: " + user_view.only_use_com_port);
                }
            });
            settings_menu.DropDownItems.Add("Flashed &Orders Directory...", null, delegate
            {
                string folder = ask_text("Flashed orders", "Folder of the flashed orders' records:", false);
                if (folder != null)
                {
                    user_view.flashed_orders_directory = folder.Trim();
                    log("Flashed orders directory: " + user_view.flashed_orders_directory);
                }
            });
            ToolStripMenuItem production = new ToolStripMenuItem("&Production");
            production.CheckOnClick = true;
            production.Click += delegate { user_view.production = production.Checked; log("Production: " + production.Checked); };
            settings_menu.DropDownItems.Add(production);
            ToolStripMenuItem printer_exists = new ToolStripMenuItem("Printer &Exists");
            printer_exists.CheckOnClick = true;
            printer_exists.Click += delegate { user_view.printer_exists = printer_exists.Checked; log("Printer exists: " + printer_exists.Checked); };
            settings_menu.DropDownItems.Add(printer_exists);
            settings_menu.DropDownOpening += delegate
            {
                production.Checked = user_view.production;
                printer_exists.Checked = user_view.printer_exists;
            };
            menu_strip.Items.Add(settings_menu);
        }

        /// <summary>Runs action on the window's thread when the window has one running.</summary>
        void on_ui(MethodInvoker action)
        {
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Opens link on the port that only_use_com_port names (else the first enumerated port that
        /// opens); false, with the reason logged, when none opens.
        /// </summary>
        bool open_serial_link(modbus_communication_class link, int baud_rate)
        {
            try
            {
                link.get_serial_ports(user_view.only_use_com_port);
                for (int i = 0; i < link.ports.Length; ++i)
                {
                    try
                    {
                        link.open_port(i, baud_rate);
                        log("Serial link on " + link.ports[i]);
                        return true;
                    }
                    catch (Exception e)
                    {
                        log(e.Message);
                    }
                }
                log("No serial port to use");
            }
            catch (Exception e)
            {
                log(e.Message);
            }
            return false;
        }

        /// <summary>A bms_modbus_class for the shown customer type on an open link, or null.</summary>
        bms_modbus_class open_bms_modbus()
        {
            if (!bms_job_done.WaitOne(0))
            {
                log("A BMS transfer is already running");
                return null;
            }
            bms_modbus_class modbus = new bms_modbus_class(100, (int)user_view.delay_cmd_to_bms, set_point_view.customer_identifier_type);
            return open_serial_link(modbus, BMS_BAUD_RATE) ? modbus : null;
        }

        /// <summary>Closes the link once the worker has ended, off the worker's own thread.</summary>
        void finish_bms_transfer(bms_modbus_class modbus)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                modbus.close();
                bms_job_done.Set();
            });
        }

        /// <summary>Reads the configuration of the BMS into the grids.</summary>
        public bool start_bms_read()
        {
            bms_modbus_class modbus = open_bms_modbus();
            if (modbus == null)
                return false;
            modbus.read_config_rx_expected_response_handler += delegate
            {
                modbus.update_config_view_from_bms_read();
                on_ui(delegate
                {
                    config_view = modbus.config_view_obj;
                    set_point_view = modbus.config_set_point_view_obj;
                    show_views();
                });
                log("Configuration read from the BMS");
                finish_bms_transfer(modbus);
            };
            modbus.read_config_rx_negative_response_handler += delegate
            {
                log(modbus.error_message);
                finish_bms_transfer(modbus);
            };
            bms_modbus = modbus;
            bms_job_done.Reset();
            log("Reading the configuration from the BMS...");
            modbus.start_read_config(bms_config_timeout);
            return true;
        }

        /// <summary>Writes the shown configuration to the BMS, once its set points pass their checks.</summary>
        public bool start_bms_write()
        {
            try
            {
                set_point_view.check_constraints();
            }
            catch (Exception e)
            {
                log("Not written, set points fail their checks:\r\n" + e.Message);
                return false;
            }
            bms_modbus_class modbus = open_bms_modbus();
            if (modbus == null)
                return false;
            modbus.config_view_obj = config_view;
            modbus.config_set_point_view_obj = set_point_view;
            modbus.write_config_rx_expected_response_handler += delegate
            {
                log("Configuration written to the BMS");
                finish_bms_transfer(modbus);
            };
            modbus.write_config_rx_negative_response_handler += delegate
            {
                log(modbus.error_message);
                finish_bms_transfer(modbus);
            };
            bms_modbus = modbus;
            bms_job_done.Reset();
            log("Writing the configuration to the BMS...");
            modbus.start_write_config(bms_config_timeout);
            return true;
        }

        /// <summary>Cancels a running read or write.</summary>
        public void cancel_bms_transfer()
        {
            if (bms_modbus != null && !bms_job_done.WaitOne(0))
                bms_modbus.cancel_config();
            else
                log("No BMS transfer to cancel");
        }
    }
}
