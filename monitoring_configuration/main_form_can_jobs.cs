using System;
using System.Threading;
using System.Windows.Forms;

namespace monitoring_configuration
{
    /// <summary>
    /// The CAN menu: monitor the BMS CAN bus through the USB-CAN adapter (bms_can_class), detect
    /// its speed, log it to CSV files and stop.
    /// </summary>
    public partial class main_form_class
    {
        const int CAN_RX_QUEUE_SIZE = 1000;
        const int CAN_RX_QUEUE_CHECK_TIME = 10;
        /// <summary>Seconds between two rows of the CSV logs.</summary>
        const int CAN_LOG_INTERVAL = 1;
        static readonly string[] CAN_BIT_RATES = { "500", "250", "125" };

        public bms_can_class can_monitor;
        public bool can_logging;
        Form can_form;
        PropertyGrid can_bms_grid;
        DataGridView can_module_grid;
        System.Windows.Forms.Timer can_refresh_timer;

        void build_can_menu()
        {
            ToolStripMenuItem can_menu = new ToolStripMenuItem("&CAN");
            can_menu.DropDownItems.Add("&Start Monitoring", null, delegate { start_can_monitoring(); });
            can_menu.DropDownItems.Add("&Detect Bus Speed", null, delegate { detect_can_bus_speed(); });
            ToolStripMenuItem logging = new ToolStripMenuItem("&Log to CSV");
            logging.CheckOnClick = true;
            logging.Click += delegate { set_can_logging(logging.Checked); };
            can_menu.DropDownItems.Add(logging);
            can_menu.DropDownItems.Add("S&top Monitoring", null, delegate { stop_can_monitoring(); });
            menu_strip.Items.Add(can_menu);
            // the monitor's threads would keep the program running after its window closes
            FormClosed += delegate { if (can_monitor != null) stop_can_monitoring(); };
        }

        /// <summary>A bms_can_class for the shown configuration.</summary>
        bms_can_class new_bms_can()
        {
            _BATTERY_TYPE battery = config_view.battery_type;
            return new bms_can_class(CAN_BIT_RATES[_CAN_BUS_SPEED_TYPE.K_BIT_500 - config_view.can_bus_speed_type],
                CAN_RX_QUEUE_SIZE, CAN_RX_QUEUE_CHECK_TIME, config_view.no_of_batteries, config_view.number_of_bmses,
                battery == _BATTERY_TYPE.UEv18Xp, battery == _BATTERY_TYPE.U2736Xp, battery == _BATTERY_TYPE.P4024Ep);
        }

        /// <summary>Cells a module of the shown battery type has.</summary>
        byte cells_per_module()
        {
            switch (config_view.battery_type)
            {
                case _BATTERY_TYPE.UEv18Xp:
                    return 12;
                case _BATTERY_TYPE.U2736Xp:
                    return 6;
                default:
                    return 4;
            }
        }

        /// <summary>Opens the adapter and shows what the BMSes send; with logging on, writes the CSV logs too.</summary>
        public bool start_can_monitoring()
        {
            if (can_monitor != null)
            {
                log("CAN monitoring is already running");
                return false;
            }
            bms_can_class can = new_bms_can();
            if (can_logging)
                can.enable_can_logging(user_view.data_logging_directory, CAN_LOG_INTERVAL, "", cells_per_module());
            try
            {
                can.open(set_point_view.vstack_can_scale_factor);
            }
            catch (Exception e)
            {
                log("CAN monitoring not started: " + e.Message);
                return false;
            }
            can_monitor = can;
            log("CAN monitoring at " + CAN_BIT_RATES[_CAN_BUS_SPEED_TYPE.K_BIT_500 - config_view.can_bus_speed_type] + " kbit/s" +
                (can_logging ? ", logging to " + user_view.data_logging_directory : ""));
            show_can_form();
            return true;
        }

        /// <summary>Tries the bus speeds in turn; the result goes to the log.</summary>
        public string detect_can_bus_speed()
        {
            if (can_monitor != null)
            {
                log("Stop CAN monitoring before detecting the bus speed");
                return null;
            }
            bms_can_class can = new_bms_can();
            bool detected;
            byte index;
            unsafe
            {
                index = can.detect_baud_rate(&detected);
            }
            can.Dispose();
            if (!detected)
            {
                log("No BMS heard on the CAN bus at " + string.Join(", ", CAN_BIT_RATES) + " kbit/s");
                return null;
            }
            log("CAN bus speed: " + CAN_BIT_RATES[index] + " kbit/s");
            return CAN_BIT_RATES[index];
        }

        /// <summary>Logging on or off is taken up by the next start; a running log goes on until Stop.</summary>
        public void set_can_logging(bool on)
        {
            can_logging = on;
            if (!on && can_monitor != null)
                can_monitor.disable_can_logging();
            log("CAN logging " + (on ? "on, to " + user_view.data_logging_directory : "off") + " from the next start");
        }

        /// <summary>Closes the adapter.</summary>
        public void stop_can_monitoring()
        {
            if (can_monitor == null)
            {
                log("CAN monitoring is not running");
                return;
            }
            if (can_refresh_timer != null)
                can_refresh_timer.Stop();
            can_monitor.Dispose();
            can_monitor = null;
            log("CAN monitoring stopped");
        }

        /// <summary>A window with the first BMS's values and one row per module, refreshed when new data arrives.</summary>
        void show_can_form()
        {
            if (can_form == null || can_form.IsDisposed)
            {
                can_form = new Form();
                can_form.Text = "BMS CAN Monitor";
                can_form.Size = new System.Drawing.Size(1100, 600);
                can_bms_grid = new PropertyGrid();
                can_bms_grid.Dock = DockStyle.Left;
                can_bms_grid.Width = 360;
                can_module_grid = new DataGridView();
                can_module_grid.Dock = DockStyle.Fill;
                can_module_grid.ReadOnly = true;
                can_form.Controls.Add(can_module_grid);
                can_form.Controls.Add(can_bms_grid);
                can_form.FormClosing += delegate { stop_can_monitoring(); };
                can_refresh_timer = new System.Windows.Forms.Timer();
                can_refresh_timer.Interval = 500;
                can_refresh_timer.Tick += delegate { refresh_can_form(); };
            }
            can_bms_grid.SelectedObject = can_monitor.all_can_data[0];
            can_module_grid.DataSource = can_monitor.all_can_data[0].battery_data;
            can_refresh_timer.Start();
            can_form.Show(this);
        }

        void refresh_can_form()
        {
            if (can_monitor == null)
                return;
            bool new_data = false;
            Monitor.Enter(can_monitor);
            for (int i = 0; i < can_monitor.new_data_rxed.Length; ++i)
                new_data |= can_monitor.new_data_rxed[i];
            Monitor.Exit(can_monitor);
            if (new_data)
            {
                // repainted, not rebuilt, so the user's place in the rows stays; the rows are drawn a level below the grid's children
                foreach (Control view in can_bms_grid.Controls) view.Invalidate(true);
                can_module_grid.Refresh();
            }
        }
    }
}
