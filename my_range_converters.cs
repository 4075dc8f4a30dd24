using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Design;


/// <summary>
/// Takes the number typed into the grid for a byte property and clamps it to the range of the
/// setter it decorates, so a value outside even the byte range (300, -5) is corrected, not refused.
/// </summary>
public class range_byte_converter_class : ByteConverter
{
  private readonly int minimum;
  private readonly int maximum;

  protected range_byte_converter_class(int minimum, int maximum)
  {
    this.minimum = minimum;
    this.maximum = maximum;
  }

  public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
  {
    string text = value as string;
    if (text == null)
      return base.ConvertFrom(context, culture, value);
    long number = long.Parse(text.Trim(), NumberStyles.Integer, culture ?? CultureInfo.CurrentCulture);
    return (byte)Math.Max(minimum, Math.Min(maximum, number));
  }
}

/// <summary>Number of battery modules, 1 to 65.</summary>
public class BatteryCountConverter : range_byte_converter_class
{
  public BatteryCountConverter() : base(1, 65) { }
}

/// <summary>Number of BMSes (and of the counts that share its range), 1 to 4.</summary>
public class BmsCountConverter : range_byte_converter_class
{
  public BmsCountConverter() : base(1, 4) { }
}

/// <summary>Customer revision, 0 to 99.</summary>
public class RevisionConverter : range_byte_converter_class
{
  public RevisionConverter() : base(0, 99) { }
}

/// <summary>Main charge current set point, 1 to 100.</summary>
public class ChargeCurrentConverter : range_byte_converter_class
{
  public ChargeCurrentConverter() : base(1, 100) { }
}

/// <summary>Equalizing charge current set point, 0 to 100.</summary>
public class EqualizingCurrentConverter : range_byte_converter_class
{
  public EqualizingCurrentConverter() : base(0, 100) { }
}

/// <summary>
/// Drop-down editor for Early_Warning_Flags: one check box per flag, the value is the OR of the
/// checked ones (None when nothing is checked).
/// </summary>
public class Warning_Editor : UITypeEditor
{
  public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
  {
    return UITypeEditorEditStyle.DropDown;
  }

  public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
  {
    IWindowsFormsEditorService editor_service = provider == null ? null :
      (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
    if (editor_service == null)
      return value;

    Early_Warning_Flags flags = value is Early_Warning_Flags ? (Early_Warning_Flags)value : Early_Warning_Flags.None;
    CheckedListBox list = new CheckedListBox();
    list.CheckOnClick = true;
    foreach (Early_Warning_Flags flag in Enum.GetValues(typeof(Early_Warning_Flags)))
    {
      if (flag != Early_Warning_Flags.None)
        list.Items.Add(flag, (flags & flag) == flag);
    }
    editor_service.DropDownControl(list);

    Early_Warning_Flags result = Early_Warning_Flags.None;
    foreach (Early_Warning_Flags flag in list.CheckedItems)
      result |= flag;
    return result;
  }
}
