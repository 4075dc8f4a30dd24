/*
 * Holds the user settings that a property grid edits, and attributes give each property its label,
 * category, help text and order. The constructor writes defaults straight into the backing fields.
 * After that, each numeric setter clamps its value into a fixed range, and each folder setter
 * keeps a new path only if that directory exists. Only the firmware and data logging folders lack
 * Browsable(false), so only they appear in the grid; the other nine properties are set from code.
 */
using System;
using System.IO;
using System.ComponentModel;

using System.ComponentModel.Design.Serialization;
using OrderedPropertyGrid;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Four properties below share the PropertyOrderAttribute value 11, so an order taken from that
/// value alone cannot separate them.
/// </summary>
[TypeConverter(typeof(PropertySorter))]           // this for PropertySort options
  
public class config_user_view_class
{
  // constructor
  public config_user_view_class()
  {
    // The numeric defaults skip the setters' clamps, yet each lies inside its setter's range. 1000
    // is within 500 to 5000, 2000 is the floor of 2000 to 5000, 10 is the ceiling of 1 to 10, and
    // 20 is within 10 to 100.
    _printer_exists = true;
    _printer_name = "TLP2844";
    _printer_check_queue_time = 1000;

    _bms_delay_before_connection = 2000;
    _bms_firmware_init_retries = 10;
    // The description tells users to enter no when they want no fixed port. The setter below
    // stores any string, null included, without a check.
    _only_use_com_port = "no";
    _delay_cmd_to_bms = 20;
    _production = false;

    // The folders start as a single space rather than null, so readers get a non-null string
    // before any folder is chosen. These fields are written directly, bypassing the
    // Directory.Exists check the setters apply.
    _bms_firmware_directory = " ";
    _flashed_orders_directory = " ";
    _data_logging_directory = " ";

  }



  #region User Configuration (browse to Folders), Flash result


  [Browsable(false)]
  [DisplayName("Printer Exists")]
  [Category("User Configuration")]
  [Description("True or False")]
  public bool printer_exists
  {
    set { _printer_exists = value; }
    get { return _printer_exists; }
  }

  private bool _printer_exists;


  [Browsable(false)]
  [DisplayName("Printer Name")]
  [Category("User Configuration")]
  [Description("Printer driver name substring to match. \r\nFor example if printer name is Zebra TLP2844, use TLP2844")]
  public string printer_name
  {
    get { return _printer_name; }
    set { _printer_name = value;
    }
  }
  private string _printer_name;


  [Browsable(false)]
  [PropertyOrderAttribute(11)]
  [TypeConverter(typeof(StringToBoolConverter))]
  [DisplayName("Printer Queue Check Time (msec)")]
  [Category("User Configuration")]
  [Description("Wait time to see if the printer queue has become empty. \r\nFor example, 1000 msec is 1 sec")]
  public uint printer_check_queue_time
  {
    get { return _printer_check_queue_time; }
    set {
      // Out-of-range values are clamped, not rejected. 300 becomes 500, 8000 becomes 5000, and
      // 1200 is kept. Exactly 500 takes the first branch and is rewritten to the same 500.
      if (value <= 500) 
        value = 500; 
      else if (value > 5000) 
        value = 5000; 

      _printer_check_queue_time = value; 
    }
  }
  private uint _printer_check_queue_time;



  [Browsable(false)]
  [PropertyOrderAttribute(11)]
  [TypeConverter(typeof(BmsDelayTypeConverter))]
  [DisplayName("Delay Before Flashing")]
  [Category("User Configuration")]
  [Description("After user selects firmware update. This delay is added before attempting connection with BMS. \r\nThis gives the user more time between selecting firmware update and then powering up the BMS")]
  public uint bms_delay_before_connection
  {
    get { return _bms_delay_before_connection; }
    set { 
        // This uses the same clamping with a higher floor. 0 or 1500 becomes 2000, 7000 becomes
        // 5000, and 3000 is kept.
        if (value <= 2000) 
            value = 2000; 
        else if (value > 5000) 
            value = 5000; 
        
        _bms_delay_before_connection = value; 
    }
  }
  private uint _bms_delay_before_connection;



  [Browsable(false)]
  [PropertyOrderAttribute(11)]
  [TypeConverter(typeof(BmsRetryTypeConverter))]
    [DisplayName("BMS Firmware Flash Retries")]
  [Category("User Configuration")]
  [Description("Number of times the PC sends the firmware initialization retries")]
  public uint bms_firmware_init_retries
  {
    get { return _bms_firmware_init_retries; }
    set { 
        // A value of 0 becomes 1, so at least one initialization attempt remains, and 25 is cut to
        // 10.
        if (value <= 1) 
            value = 1; 
        else if (value > 10) 
            value = 10; 

      _bms_firmware_init_retries = value; 
    }
  }
  private uint _bms_firmware_init_retries;


  [Browsable(false)]
  [Category("User Configuration")]
  [Description("Only use the following com port. If you don't want a fixed com port \r\n- - set this field to no")]
  [DisplayName("Only Use Specified COM port")]
  public string only_use_com_port
  {
    get { return _only_use_com_port; }
    set { _only_use_com_port = value; }
  }
  private string _only_use_com_port;

  [Browsable(false)]
  [PropertyOrderAttribute(11)]
  [TypeConverter(typeof(DelayCommandTypeConverter))]
  [Category("User Configuration")]
  [Description("Minimum delay between flashing commands sent to the BMS (for example - 20 msec)")]
  [DisplayName("Min delay between flash commands")]
  public uint delay_cmd_to_bms
  {
    get { return _delay_cmd_to_bms; }
    set { 
        // A typed 5 becomes 10, and 250 becomes 100.
        if (value <= 10) 
            value = 10; 
        else if (value > 100) 
            value = 100; 
        
        
        _delay_cmd_to_bms = value; 
    }
  }
  private uint _delay_cmd_to_bms;

 

    [Browsable(false)]
    [DisplayName("Production Version of the Application")]
  [Category("User Configuration")]
  [Description("Set to True or False. (false is for lab version of this application)")]
  public bool production
  {
    set { _production = value; }
    get { return _production; }
  }

  private bool _production;




  [DisplayName("BMS Firmware Directory")]
  [Category("User Configuration")]
  [Description("BMS Firmware directory location")]
  public string bms_firmware_directory
  {
    get { return _bms_firmware_directory; }
    // A path that does not exist fails Directory.Exists, and so do an empty string and null. The
    // assignment is then dropped silently, the previous folder stays, and the grid shows no error.
    // A relative path is tested against the process's current directory.
    set { if (Directory.Exists(value)) _bms_firmware_directory = value; }
  }
  private string _bms_firmware_directory;



  [Browsable(false)]
  [DisplayName("Flashed BMS Orders Directory")]
  [Category("User Configuration")]
  [Description("Flashed BMS Orders Directory location. \r\nThis directory has the history of flashed BMSes")]
  public string flashed_orders_directory
  {
    get { return _flashed_orders_directory; }
    // This uses the same existence test, but the property is hidden from the grid, so paths arrive
    // only from code.
    set { if (Directory.Exists(value)) _flashed_orders_directory = value; }
  }
  private string _flashed_orders_directory;




  [DisplayName("CAN Data Logging Directory")]
  [Category("User Configuration")]
  [Description("CAN Data Logging Directory location. \r\nThis directory must exist otherwise location is not accepted")]
  public string data_logging_directory
  {
    get { return _data_logging_directory; }
    // The description shown to the user states the same rule: a missing directory leaves the
    // earlier location in place.
    set { if (Directory.Exists(value)) _data_logging_directory = value; }
  }
  private string _data_logging_directory;



  #endregion

}
