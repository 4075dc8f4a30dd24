/*
 * Type converters for property grid entries. Each is a framework number converter whose
 * CanConvertFrom is overridden to answer yes for string and to pass any other source type to the
 * base class. Parsing stays in the base: text is turned into the base's number type. Text that is
 * not a number, or lies outside that type's range, makes the conversion fail before any property
 * setter runs. Three of these converters are attached to the uint settings of
 * config_user_view_class, and the setters there then clamp the parsed value.
 */
using System;
using System.ComponentModel;                // needed because of the TypeConverter class
using System.ComponentModel.Design.Serialization;


/// <summary>
/// The grid's editor lets the user type the delay as text. Without accepting string here, the grid
/// would refuse typed input for this property. The conversion itself is done by the framework
/// converter of the property's type, which each of these classes derives from.
/// </summary>
public class BmsDelayTypeConverter : UInt32Converter
{
  /// <summary>
  /// The string test comes first, so a string source returns true without asking the base. For
  /// example, a typed 9000 is parsed to 9000 and then cut to 5000 by the
  /// bms_delay_before_connection setter. A typed -1 fails the uint parse and never reaches the
  /// setter.
  /// </summary>
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

public class BmsRetryTypeConverter : UInt32Converter
{
  /// <summary>
  /// Used by bms_firmware_init_retries. Text 0 converts to 0 and the setter raises it to 1, so the
  /// stored value differs from what was typed, with no error shown.
  /// </summary>
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

public class DelayCommandTypeConverter : UInt32Converter
{
  /// <summary>
  /// Used by delay_cmd_to_bms. Text 5 parses and is raised to 10, while text 20.5 is not a whole
  /// number and the base conversion fails.
  /// </summary>
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}


/// <summary>
/// StringSourceConverter01 through StringSourceConverter33 differ only in their base, the framework
/// converter of the property type they decorate. Each one
/// reports that string input can be converted and defers every other type to the base class. A
/// change to one should be repeated in all of them, or they will start to behave differently.
/// </summary>
public class StringSourceConverter01 : ByteConverter
{
  /// <summary>
  /// Byte base: text 255 converts, while 256 and -1 fall outside 0 to 255 and fail in the base
  /// conversion.
  /// </summary>
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter02 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// The UInt16 base accepts 0 to 65535, so text 65535 converts and 70000 fails.
/// </summary>
public class StringSourceConverter03 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// A second UInt16 variant, which behaves exactly like 03.
/// </summary>
public class StringSourceConverter04 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 05 to 09 are five more Byte variants; text such as 12 converts, while 12.5 or abc fails in the
/// base.
/// </summary>
public class StringSourceConverter05 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter06 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter07 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter08 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter09 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 10 to 13 are UInt16 variants, which accept whole-number text from 0 to 65535 like 03 and 04.
/// </summary>
public class StringSourceConverter10 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter11 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter12 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter13 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

/// <summary>
/// 14 and 15 continue the UInt16 group begun at 10.
/// </summary>
public class StringSourceConverter14 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

public class StringSourceConverter15 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// A Byte base, with the same 0 to 255 limit as 01 and 02.
/// </summary>
public class StringSourceConverter16 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

/// <summary>
/// 17 is a UInt16 variant placed between Byte ones, so the base type must be checked class by class
/// rather than assumed from the neighbours.
/// </summary>
public class StringSourceConverter17 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 18 to 20 return to the Byte base.
/// </summary>
public class StringSourceConverter18 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter19 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter20 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 21 and 22 use the UInt16 base again.
/// </summary>
public class StringSourceConverter21 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter22 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}

/// <summary>
/// SByte base, which is signed: text -128 and 127 convert, while 128 and 200 fail. A minus sign is
/// accepted here but not by the Byte and UInt16 variants.
/// </summary>
public class StringSourceConverter23 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter24 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter25 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}


/// <summary>
/// 26 to 28 complete the run of six SByte variants, 23 through 28.
/// </summary>
public class StringSourceConverter26 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter27 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter28 : SByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 29 and 30 use the UInt16 base.
/// </summary>
public class StringSourceConverter29 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
public class StringSourceConverter30 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// 31 is the last Byte variant.
/// </summary>
public class StringSourceConverter31 : ByteConverter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// The only Int16 base in this file: text from -32768 to 32767 converts, so -300 works where an
/// SByte variant would fail.
/// </summary>
public class StringSourceConverter32 : Int16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
/// <summary>
/// The last UInt16 variant. Like every class here, it passes context to the base unchanged, so a
/// null context is handled by the framework converter, not by this method.
/// </summary>
public class StringSourceConverter33 : UInt16Converter
{
  public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    return source_type == typeof(string) || base.CanConvertFrom(context, source_type);
  }
}
