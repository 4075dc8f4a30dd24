/*
 * Holds one battery module's raw readings as public fields, alongside a parallel set of snapshot
 * fields, and exposes read-only string properties that turn those raw integers into display text.
 * Because the fields are public, any caller can write them, and each getter reads and scales them
 * on every access, for example thousandths to volts or hundredths to whole units. The DisplayName
 * attributes supply the captions that property-descriptor consumers, such as WinForms data-bound
 * grids or property grids, show for each property. The constructor creates the per-cell
 * StringBuilders, and they must exist before any cell property is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

public class BATTERY_CLASS
{
    // Reused builders avoid repeated string concatenation in frequently read properties.
    public StringBuilder _cell_12_sb;
    public StringBuilder _cell_11_sb;
    public StringBuilder _cell_10_sb;
    public StringBuilder _cell_9_sb;
    public StringBuilder _cell_8_sb;
    public StringBuilder _cell_7_sb;
    public StringBuilder _cell_6_sb;
    public StringBuilder _cell_5_sb;
    public StringBuilder _cell_4_sb;
    public StringBuilder _cell_3_sb;
    public StringBuilder _cell_2_sb;
    public StringBuilder _cell_1_sb;

    /// <summary>
    /// Formats cell 12 as volts with three decimals plus a balancing flag. Cells 11 down to 1
    /// repeat this exact pattern with their own value field, flag and builder.
    /// </summary>
    [DisplayName("Cell 12 V/Balancing")]
    public string Cell12Display
    {
        get
        {
            // Zero is treated as no reading yet, so a genuine zero reading also shows as "..".
            if (_cell_12 != 0)
            {
                // Clearing first is required because the same builder is reused on every read;
                // without it, text from earlier reads would pile up in the result.
                _cell_12_sb.Clear();
                // The raw value is in thousandths of a volt: 3712 becomes 3.712 and formats as
                // "3.712", and the ushort ceiling of 65535 gives "65.535". F3 follows the current
                // culture, so the decimal separator may be a comma.
                float temp = (float)((_cell_12) / 1000d);
                _cell_12_sb.Append(temp.ToString("F3"));
                // ToString produces a new string, so the returned text is not affected when the
                // builder is cleared on the next read. With the flag set, 3712 yields "3.712/Y",
                // and with it clear, "3.712/N".
                if (_cell_12_intra_balance == true)
                    return _cell_12_sb.Append("/Y").ToString();
                else
                    return _cell_12_sb.Append("/N").ToString();
            }
            return "..";
        }
    }

    /// <summary>
    /// Same format as cell 12, reading _cell_11, _cell_11_intra_balance and _cell_11_sb.
    /// </summary>
    [DisplayName("Cell 11 V/Balancing")]
    public string Cell11Display
    {
        get
        {
            if (_cell_11 != 0)
            {
                _cell_11_sb.Clear();
                float temp = (float)((_cell_11) / 1000d);
                _cell_11_sb.Append(temp.ToString("F3"));
               
                if (_cell_11_intra_balance == true)
                    return _cell_11_sb.Append("/Y").ToString();
                else
                    return _cell_11_sb.Append("/N").ToString();
            }
            return "..";
        }
    }

    [DisplayName("Cell 10 V/Balancing")]
    public string Cell10Display
    {
        get
        {
            if (_cell_10 != 0)
            {
                _cell_10_sb.Clear();
                float temp = (float)((_cell_10) / 1000d);
                _cell_10_sb.Append(temp.ToString("F3"));
 
                if (_cell_10_intra_balance == true)
                    return _cell_10_sb.Append("/Y").ToString();
                else
                    return _cell_10_sb.Append("/N").ToString();
            }
            return "..";
        }

    }

    [DisplayName("Cell 9 V/Balancing")]
    public string Cell9Display
    {
        get
        {
            if (_cell_9 != 0)
            {
                _cell_9_sb.Clear();
                float temp = (float)((_cell_9) / 1000d);
                _cell_9_sb.Append(temp.ToString("F3"));
                if (_cell_9_intra_balance == true)
                    return _cell_9_sb.Append("/Y").ToString();
                else
                    return _cell_9_sb.Append("/N").ToString();
            }
            return "..";
        }
    }

    [DisplayName("Cell 8 V/Balancing")]
    public string Cell8Display
    {
        get
        {
            if (_cell_8 != 0)
            {
                _cell_8_sb.Clear();
                float temp = (float)((_cell_8) / 1000d);
                _cell_8_sb.Append(temp.ToString("F3"));
                if (_cell_8_intra_balance == true)
                    return _cell_8_sb.Append("/Y").ToString();
                else
                    return _cell_8_sb.Append("/N").ToString();
            }
            return "..";
        }

    }

    [DisplayName("Cell 7 V/Balancing")]
    public string Cell7Display
    {
        get
        {
            if (_cell_7 != 0)
            {
                _cell_7_sb.Clear();
                float temp = (float)((_cell_7) / 1000d);
                _cell_7_sb.Append(temp.ToString("F3"));
                if (_cell_7_intra_balance == true)
                    return _cell_7_sb.Append("/Y").ToString();
                else
                    return _cell_7_sb.Append("/N").ToString();
            }
            return "..";
        }
    }


    [DisplayName("Cell 6 V/Balancing")]
    public string Cell6Display
    {
        get
        {
            if (_cell_6 != 0)
            {
                _cell_6_sb.Clear();
                float temp = (float)((_cell_6) / 1000d);
                _cell_6_sb.Append(temp.ToString("F3"));
                if (_cell_6_intra_balance == true)
                    return _cell_6_sb.Append("/Y").ToString();
                else
                    return _cell_6_sb.Append("/N").ToString();
            }
            return "..";
        }
    }

    [DisplayName("Cell 5 V/Balancing")]
    public string Cell5Display
    {
        get
        {
            if (_cell_5 != 0)
            {
                _cell_5_sb.Clear();
                float temp = (float)((_cell_5) / 1000d);
                _cell_5_sb.Append(temp.ToString("F3"));
                if (_cell_5_intra_balance == true)
                    return _cell_5_sb.Append("/Y").ToString();
                else
                    return _cell_5_sb.Append("/N").ToString();
            }
            return "..";
        }
    }


    [DisplayName("Cell 4 V/Balancing")]
    public string Cell4Display
    {
        get
        {
            if (_cell_4 != 0)
            {
                _cell_4_sb.Clear();
                float temp = (float)((_cell_4) / 1000d);
                _cell_4_sb.Append(temp.ToString("F3"));
                if (_cell_4_intra_balance == true)
                    return _cell_4_sb.Append("/Y").ToString();
                else
                    return _cell_4_sb.Append("/N").ToString();
            }
            return "..";
        }
    }


    [DisplayName("Cell 3 V/Balancing")]
    public string Cell3Display
    {
        get
        {
            if (_cell_3 != 0)
            {
                _cell_3_sb.Clear();
                float temp = (float)((_cell_3) / 1000d);
                _cell_3_sb.Append(temp.ToString("F3"));
                if (_cell_3_intra_balance == true)
                    return _cell_3_sb.Append("/Y").ToString();
                else
                    return _cell_3_sb.Append("/N").ToString();
            }
            return "..";
        }
    }


    [DisplayName("Cell 2 V/Balancing")]
    public string Cell2Display
    {
        get
        {
            if (_cell_2 != 0)
            {
                _cell_2_sb.Clear();
                float temp = (float)((_cell_2) / 1000d);
                _cell_2_sb.Append(temp.ToString("F3"));
                if (_cell_2_intra_balance == true)
                    return _cell_2_sb.Append("/Y").ToString();
                else
                    return _cell_2_sb.Append("/N").ToString();
            }
            return "..";
        }

    }






    /// <summary>
    /// Same pattern for cell 1. Its builder must be non-null, which the constructor ensures unless
    /// a caller replaces the public field.
    /// </summary>
    [DisplayName("Cell 1 V/Balancing")]
    public string Cell1Display
    {
        get
        {

            if (_cell_1 != 0)
            {
                _cell_1_sb.Clear();
                float temp = (float)((_cell_1) / 1000d);
                _cell_1_sb.Append(temp.ToString("F3"));
                if (_cell_1_intra_balance == true)
                    return _cell_1_sb.Append("/Y").ToString();
                else
                    return _cell_1_sb.Append("/N").ToString();
            }
            return "..";
        }
    }


    /// <summary>
    /// Board temperature is stored as a signed short in hundredths of a degree: 2537 shows "25.37"
    /// and -512 shows "-5.12".
    /// </summary>
    [DisplayName("PCBA Temp.(C)")]
    public string PCBA_Temp
    {
        get
        {
            float temp = (float)(_pcba_temp / 100d);
            return temp.ToString("F2");
        }

    }
    
    /// <summary>
    /// Boolean flags in this class display as "Y" or "N" rather than True or False.
    /// </summary>
    [DisplayName("Inter-Bal.")]
    public string Inter_Balance
    {
        get
        {
            if (_inter_balance == true)
                return "Y";
            else
                return "N";
        }
    } 
   
    /// <summary>
    /// Same scaling as PCBA_Temp but reading _temp; the short range limits the shown span to
    /// -327.68 through 327.67.
    /// </summary>
    [DisplayName("Max. Cell Temp.(C)")]
    public string Temp
    {
        get
        {
            float temp = (float)(_temp / 100d);//0.01deg
            return temp.ToString("F2");
        }

    }
    [DisplayName("SOC")]
    public string StateOfChargeText
    {
        get
        {
            // The state of charge is a byte where 255 means full, rescaled to percent: 255 gives
            // "100.00", 128 gives 12800 / 255 ≈ 50.196, shown as "50.20", and 0 gives "0.00".
            float temp = (float)(StateOfChargeRaw * 100d / 255d);
            return temp.ToString("F2");
        }

    }

    /// <summary>
    /// Current is held as a signed int in hundredths: -1234 shows "-12.34". Large magnitudes lose
    /// their low digits through the float cast, since a float keeps only about seven significant
    /// digits.
    /// </summary>
    [DisplayName("Current")]
    public string Current
    {
        get
        {
            float temp = (float)(_current / 100d);
            return temp.ToString("F2");
        }


    }
    /// <summary>
    /// Sanity_Error and Exists just mirror their backing flags, with no scaling.
    /// </summary>
    [DisplayName("Sanity Error")]
    public string Sanity_Error
    {
        get
        {
            if (_sanity_error == true)
                return "Y";
            else
                return "N";
        }


    }
    [DisplayName("Exists")]
    public string Exists
    {
        get
        {
            if (_exists == true)
                return "Y";
            else
                return "N";
        }

    }

    /// <summary>
    /// Returns the stored field as it is. It starts as an empty string, not null, so readers see ""
    /// until a firmware number is assigned.
    /// </summary>
    [DisplayName("Firmware #")]
    public string FIRMWARE_NO
    {
        get
        {

            return _firmware_no;
        }
    }

    /// <summary>
    /// Passes the public SerialNumberText field through unchanged.
    /// </summary>
    [DisplayName("S/N #")]
    public string SerialNumber
    {
        get
        {

            return SerialNumberText;
        }
    }


    /// <summary>
    /// Prints the module ID byte in decimal, from 0 to 255; right after construction it shows "0".
    /// </summary>
    [DisplayName("Module ID")]
    public string ModuleId
    {
        get
        {
            byte temp = ModuleIdValue;
            return temp.ToString();
        }
    }

    public string SerialNumberText;
    public string _firmware_no;

    /// <summary>
    /// Byte-keyed strings, created with room for five entries. The capacity is only a starting
    /// size, and the dictionary grows past it when more keys are added.
    /// </summary>
    public Dictionary<byte, string> module_tla_serial_no;

    /// <summary>
    /// These two snapshot strings start empty, unlike the other snapshot strings declared below,
    /// which stay null until something assigns them.
    /// </summary>
    public string _tla_snapshot;
    public string _firmware_no_snapshot;

    /// <summary>
    /// Set to false by the constructor; nothing in this class changes it afterward.
    /// </summary>
    public bool _battery_inventory_data_logged;

    /// <summary>
    /// Zeroing the numbers and clearing the flags repeats the C# field defaults. The steps that
    /// matter are the builders, the empty strings and the dictionary, which would otherwise be
    /// null. Most snapshot fields are not touched here and keep their defaults.
    /// </summary>
    public BATTERY_CLASS()
    {
        _sanity_error = false;
        _exists = false;
        ModuleIdValue = 0;
        _current = 0;
        StateOfChargeRaw = 0;
        _temp = 0;
        _inter_balance = false;
        _pcba_temp = 0;
        _min_bat_temp = 0;
        _discharge_coulomb_count = 0;
        _discharge_capacity = 0;
        _cell_1 = 0;
        _cell_1_intra_balance = false;
        _cell_2 = 0;
        _cell_2_intra_balance = false;
        _cell_3 = 0;
        _cell_3_intra_balance = false;
        _cell_4 = 0;
        _cell_4_intra_balance = false;
        _cell_5 = 0;
        _cell_5_intra_balance = false;
        _cell_6 = 0;
        _cell_6_intra_balance = false;
        _cell_7 = 0;
        _cell_7_intra_balance = false;
        _cell_8 = 0;
        _cell_8_intra_balance = false;
        _cell_9 = 0;
        _cell_9_intra_balance = false;
        _cell_10 = 0;
        _cell_10_intra_balance = false;
        _cell_11 = 0;
        _cell_11_intra_balance = false;
        _cell_12 = 0;
        _cell_12_intra_balance = false;

        // Every cell display getter dereferences its builder, so all twelve must be created before
        // any cell property is read.
        _cell_1_sb = new StringBuilder();
        _cell_2_sb = new StringBuilder();
        _cell_3_sb = new StringBuilder();
        _cell_4_sb = new StringBuilder();
        _cell_5_sb = new StringBuilder();
        _cell_6_sb = new StringBuilder();
        _cell_7_sb = new StringBuilder();
        _cell_8_sb = new StringBuilder();
        _cell_9_sb = new StringBuilder();
        _cell_10_sb = new StringBuilder();
        _cell_11_sb = new StringBuilder();
        _cell_12_sb = new StringBuilder();

        SerialNumberText = string.Empty;
        _firmware_no = string.Empty;

        module_tla_serial_no = new Dictionary<byte, string>(5);

        _tla_snapshot = string.Empty;
        _firmware_no_snapshot = string.Empty;

        _battery_inventory_data_logged = false;
    }
    /// <summary>
    /// Live raw values that the display properties above read on every access.
    /// </summary>
    public bool _sanity_error;
    public bool _exists;
    public byte ModuleIdValue;
    public int _current;
    public byte StateOfChargeRaw;
    public short _temp;
    public bool _inter_balance;
    public short _pcba_temp;
    /// <summary>
    /// _min_bat_temp, _discharge_coulomb_count and _discharge_capacity have no display property in
    /// this class.
    /// </summary>
    public short _min_bat_temp;
    public int _discharge_coulomb_count;
    public int _discharge_capacity;
    /// <summary>
    /// Each cell pairs a raw ushort voltage in thousandths of a volt with a flag that the display
    /// appends as /Y or /N.
    /// </summary>
    public ushort _cell_1;
    public bool _cell_1_intra_balance;
    public ushort _cell_2;
    public bool _cell_2_intra_balance;
    public ushort _cell_3;
    public bool _cell_3_intra_balance;
    public ushort _cell_4;
    public bool _cell_4_intra_balance;
    public ushort _cell_5;
    public bool _cell_5_intra_balance;
    public ushort _cell_6;
    public bool _cell_6_intra_balance;
    public ushort _cell_7;
    public bool _cell_7_intra_balance;
    public ushort _cell_8;
    public bool _cell_8_intra_balance;
    public ushort _cell_9;
    public bool _cell_9_intra_balance;
    public ushort _cell_10;
    public bool _cell_10_intra_balance;
    public ushort _cell_11;
    public bool _cell_11_intra_balance;
    public ushort _cell_12;
    public bool _cell_12_intra_balance;

    /// <summary>
    /// Snapshot copies mostly share the types of their live counterparts, but the ID and the two
    /// discharge values are held as strings here.
    /// </summary>
    public bool _sanity_error_snapshot;
    public bool _exists_snapshot;

    /// <summary>
    /// _id_snapshot is a string while ModuleIdValue is a byte, so copying between them needs a
    /// conversion.
    /// </summary>
    public string _id_snapshot;
    public int _current_snapshot;
    public byte _soc_snapshot;
    public short _temp_snapshot;
    public bool _inter_balance_snapshot;
    public short _pcba_temp_snapshot;
    public short _min_bat_temp_snapshot;
    public string _discharge_coulomb_count_snapshot;
    public string _discharge_capacity_snapshot;
    public ushort _cell_1_snapshot;
    public bool _cell_1_intra_balance_snapshot;
    public ushort _cell_2_snapshot;
    public bool _cell_2_intra_balance_snapshot;
    public ushort _cell_3_snapshot;
    public bool _cell_3_intra_balance_snapshot;
    public ushort _cell_4_snapshot;
    public bool _cell_4_intra_balance_snapshot;
    public ushort _cell_5_snapshot;
    public bool _cell_5_intra_balance_snapshot;
    public ushort _cell_6_snapshot;
    public bool _cell_6_intra_balance_snapshot;
    public ushort _cell_7_snapshot;
    public bool _cell_7_intra_balance_snapshot;
    public ushort _cell_8_snapshot;
    public bool _cell_8_intra_balance_snapshot;
    public ushort _cell_9_snapshot;
    public bool _cell_9_intra_balance_snapshot;
    public ushort _cell_10_snapshot;
    public bool _cell_10_intra_balance_snapshot;
    public ushort _cell_11_snapshot;
    public bool _cell_11_intra_balance_snapshot;
    public ushort _cell_12_snapshot;
    public bool _cell_12_intra_balance_snapshot;

 
}
