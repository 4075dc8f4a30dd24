/*
 * The main window holds the loaded configuration, three views of it and a log that every job
 * writes to. The constructor starts from defaults, lays out the three grids, the log box and the
 * menu bar, shows the defaults, then opens the shipped configuration if one lies in the program's
 * folder. Opening loads into a fresh bms_config_class and swaps it in only when both loads
 * succeed; saving first checks the set points, copies the three views back into config, then
 * writes the file and its C header. Handlers on the menu collect their input through ask_text
 * before calling the public job methods, which report through log and return whether they
 * succeeded.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace monitoring_configuration
{
    /// <summary>
    /// The main window: the configuration grid, the set-point grid of the configuration's customer
    /// type, the user settings grid, a log box where every job writes its result or its error, and
    /// the menu bar of the jobs. Each job is a public method that the menu calls after its dialogs.
    /// </summary>
    public partial class main_form_class : Form
    {
        /// <summary>
        /// Joined to application_folder by the constructor; when that file exists it is opened at
        /// start-up, so its values replace the defaults before the window is shown.
        /// </summary>
        public const string SHIPPED_CONFIG_FILE = "bms_config.xml";

        public bms_config_class config;
        public config_view_class config_view;
        public config_set_point_view_class set_point_view;
        public config_user_view_class user_view;
        public string identity;
        public string application_folder;

        PropertyGrid config_grid;
        PropertyGrid set_point_grid;
        PropertyGrid user_grid;
        TextBox log_box;
        MenuStrip menu_strip;
        /// <summary>
        /// Every logged line, kept for log_contents; guarded by a lock on itself because log may be
        /// called from threads other than the window's.
        /// </summary>
        readonly StringBuilder log_text = new StringBuilder();

        public main_form_class(string identity, string application_folder)
        {
            this.identity = identity;
            this.application_folder = application_folder;
            config = new bms_config_class();
            config_view = new config_view_class();
            // The standard set-point view stays in use until a file whose customer type is
            // TEMP_CONTROL is opened.
            set_point_view = new config_set_point_view_class_std();
            user_view = new config_user_view_class();

            Text = "BMS Configuration and Monitoring - " + identity;
            Size = new Size(1200, 760);

            config_grid = new PropertyGrid();
            config_grid.Dock = DockStyle.Fill;
            config_grid.PropertySort = PropertySort.Categorized;
            set_point_grid = new PropertyGrid();
            set_point_grid.Dock = DockStyle.Fill;
            set_point_grid.PropertySort = PropertySort.Categorized;
            user_grid = new PropertyGrid();
            user_grid.Dock = DockStyle.Fill;
            user_grid.PropertySort = PropertySort.Categorized;

            TableLayoutPanel grids = new TableLayoutPanel();
            grids.Dock = DockStyle.Fill;
            grids.ColumnCount = 3;
            grids.RowCount = 1;
            // Three equal columns, left to right: configuration, set points, user settings.
            for (int i = 0; i < 3; ++i)
                grids.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
            grids.Controls.Add(config_grid, 0, 0);
            grids.Controls.Add(set_point_grid, 1, 0);
            grids.Controls.Add(user_grid, 2, 0);

            log_box = new TextBox();
            log_box.Multiline = true;
            log_box.ReadOnly = true;
            log_box.ScrollBars = ScrollBars.Vertical;
            log_box.Dock = DockStyle.Bottom;
            log_box.Height = 200;

            menu_strip = new MenuStrip();
            build_file_menu();
            build_bms_menu();
            build_flash_menu();
            build_can_menu();
            build_xp_menu();
            build_rt_menu();

            // WinForms docks the last-added control first, so menu_strip takes the top, log_box
            // the bottom, and grids, with Fill, gets what is left.
            Controls.Add(grids);
            Controls.Add(log_box);
            Controls.Add(menu_strip);
            MainMenuStrip = menu_strip;

            // Shown before the shipped file is tried, so the grids hold the defaults when that
            // file is missing or refused.
            show_views();
            string shipped = Path.Combine(application_folder, SHIPPED_CONFIG_FILE);
            if (File.Exists(shipped))
                open_config_file(shipped);
        }

        #region log
        /// <summary>Writes one line to the log box; safe from any thread.</summary>
        public void log(string message)
        {
            // At 14:05:09, log(" Saved a.xml ") produces "14:05:09  Saved a.xml" followed by a
            // newline.
            string line = DateTime.Now.ToString("HH:mm:ss") + "  " + message.Trim() + Environment.NewLine;
            lock (log_text)
            {
                log_text.Append(line);
            }
            Console.Write(line);
            // InvokeRequired can only be trusted once the box has a handle; before that, for
            // example while the constructor opens the shipped file, the text is appended directly.
            if (log_box.IsHandleCreated && log_box.InvokeRequired)
                log_box.BeginInvoke((MethodInvoker)delegate { log_box.AppendText(line); });
            else
                log_box.AppendText(line);
        }

        /// <summary>All that was logged so far.</summary>
        public string log_contents
        {
            // Taken under the same lock as log, so a reader never sees a line half appended.
            get { lock (log_text) { return log_text.ToString(); } }
        }
        #endregion

        #region configuration file jobs
        void build_file_menu()
        {
            ToolStripMenuItem file_menu = new ToolStripMenuItem("&File");
            file_menu.DropDownItems.Add("&Open Configuration...", null, delegate { menu_open_config(); });
            file_menu.DropDownItems.Add("&Save Configuration As...", null, delegate { menu_save_config(); });
            file_menu.DropDownItems.Add("&Check Password...", null, delegate { menu_check_password(); });
            file_menu.DropDownItems.Add(new ToolStripSeparator());
            file_menu.DropDownItems.Add("E&xit", null, delegate { Close(); });
            menu_strip.Items.Add(file_menu);
        }

        /// <summary>Shows the views in the grids, the set-point view being the one of the configuration's customer type.</summary>
        void show_views()
        {
            config_grid.SelectedObject = config_view;
            set_point_grid.SelectedObject = set_point_view;
            user_grid.SelectedObject = user_view;
        }

        /// <summary>
        /// Opens a configuration file with its length and hash checked and fills the grids.
        /// </summary>
        public bool open_config_file(string file_name)
        {
            // A separate object, so a refused file leaves config and the views exactly as they
            // were.
            bms_config_class loaded = new bms_config_class();
            try
            {
                loaded.load_user_config(file_name);
                loaded.load_customer_config(file_name, true);
            }
            catch (Exception e)
            {
                log("Refused: " + e.Message);
                return false;
            }
            config = loaded;
            config_view = new config_view_class();
            // The set-point view class follows the file's customer type: TEMP_CONTROL gets the
            // cyrazo view, every other type the standard one. Both views are new objects, filled
            // from config below.
            if (config.customer_identifier_type == bms_config_class._CUSTOMER_IDENTIFIER_TYPE.TEMP_CONTROL)
                set_point_view = new config_set_point_view_class_cyrazo();
            else
                set_point_view = new config_set_point_view_class_std();
            config.update_property_view(config_view);
            config.update_property_view(set_point_view);
            // user_view is kept and refilled rather than replaced, so the user grid keeps the same
            // object.
            config.update_user_property_view(user_view);
            show_views();
            log("Opened " + file_name + " (" + set_point_view.customer_identifier_type + ")");
            return true;
        }

        /// <summary>
        /// Saves the grids to file_name with the password (null or empty for none) and the
        /// description, then writes the C header beside it. The set points are checked first.
        /// </summary>
        public bool save_config_file(string file_name, string password, string description)
        {
            try
            {
                // check_constraints throws with its reasons; on failure nothing is copied into
                // config and no file is touched.
                set_point_view.check_constraints();
            }
            catch (Exception e)
            {
                log("Not saved, set points fail their checks:\r\n" + e.Message);
                return false;
            }
            try
            {
                // The three views are copied into config before save_config, so the file holds
                // what the grids show, including edits never saved before.
                config.save_config_from_property_view(config_view);
                config.save_config_from_property_view(set_point_view);
                config.save_config_from_user_property_view(user_view);
                // An empty password is passed as null, meaning the file is saved without one.
                config.save_config(file_name, identity, string.IsNullOrEmpty(password) ? null : password, description);
            }
            catch (Exception e)
            {
                log("Not saved: " + e.Message);
                return false;
            }
            log("Saved " + file_name);
            try
            {
                // Runs only after the file is saved; if it throws, the method returns false even
                // though the configuration file is already written.
                config.generate_header_file();
            }
            catch (Exception e)
            {
                log("Header file not written: " + e.Message);
                return false;
            }
            log("Wrote " + config.config_header_file);
            return true;
        }

        /// <summary>
        /// Checks a password against the loaded file. A file saved without a password has none to
        /// check and passes.
        /// </summary>
        public bool check_password(string password)
        {
            bool ok;
            // A configuration without a password passes at once, without calling password_ok.
            if (string.IsNullOrEmpty(config.password))
            {
                log("The configuration has no password");
                return true;
            }
            try
            {
                // A null password is checked as the empty string.
                ok = config.password_ok(password ?? "");
            }
            catch (Exception e)
            {
                log("Password not checked: " + e.Message);
                return false;
            }
            log(ok ? "Password is correct" : "Wrong password");
            return ok;
        }

        void menu_open_config()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Configuration (*.xml)|*.xml|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    open_config_file(dialog.FileName);
            }
        }

        void menu_save_config()
        {
            string file_name;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Configuration (*.xml)|*.xml";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                file_name = dialog.FileName;
            }
            // overwriting the loaded file needs its password
            if (config.config_file != null && Path.GetFullPath(file_name) == Path.GetFullPath(config.config_file))
            {
                // Asked only when the target resolves to the same full path as the loaded file;
                // cancelling the dialog or giving a wrong password ends the save with nothing
                // written.
                string current = ask_text("Password", "Password of " + Path.GetFileName(file_name) + ":", true);
                if (current == null || !check_password(current))
                    return;
            }
            // null means the operator cancelled and the save stops; an empty string means save
            // without a password.
            string password = ask_text("Password", "New password (empty for none):", true);
            if (password == null)
                return;
            string description = ask_text("Description", "Description:", false);
            if (description == null)
                return;
            save_config_file(file_name, password, description);
        }

        void menu_check_password()
        {
            string password = ask_text("Password", "Password of the loaded configuration:", true);
            if (password != null)
                check_password(password);
        }
        #endregion

        /// <summary>Asks the operator for one line of text; null when cancelled.</summary>
        public string ask_text(string title, string prompt, bool hidden)
        {
            using (Form dialog = new Form())
            {
                dialog.Text = title;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.ClientSize = new Size(360, 100);
                Label label = new Label();
                label.Text = prompt;
                label.SetBounds(10, 10, 340, 20);
                TextBox box = new TextBox();
                // Masks the typed characters when the caller asks for a password.
                box.UseSystemPasswordChar = hidden;
                box.SetBounds(10, 35, 340, 20);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(190, 65, 75, 25);
                Button cancel = new Button();
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(275, 65, 75, 25);
                dialog.Controls.AddRange(new Control[] { label, box, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // On OK the box's text is returned even when empty; closing or cancelling the
                // dialog gives null, which callers treat as abandoning the job.
                return dialog.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }
    }
}
