using System;
using System.ComponentModel;                // needed because of the TypeConverter class
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;


/// <summary>
/// The grid's editor lets the user type the delay as text. Without accepting string here, the grid
/// would refuse typed input for this property. Only CanConvertFrom is overridden, so the conversion
/// itself is left to the TypeConverter base.
/// </summary>
public class BmsDelayTypeConverter : TypeConverter
{
  /// <summary>
  /// MarshalAs U1 only affects how the bool is marshalled to unmanaged callers, as one byte.
  /// Managed callers see an ordinary bool.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    // String is always accepted. Every other source type gets whatever answer the base
    // TypeConverter gives.
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

/// <summary>
/// This converter accepts typed text for the retry count in the same way. The clamp to 1..10 still
/// happens later, in the property setter.
/// </summary>
public class BmsRetryTypeConverter : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

/// <summary>
/// This converter accepts typed text for the delay between flash commands. The 10..100 msec limit
/// is applied by the setter, not here.
/// </summary>
public class DelayCommandTypeConverter : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}


/// <summary>
/// StringSourceConverter01 through StringSourceConverter33 are identical to each other. Each one
/// reports that string input can be converted and defers every other type to the base class. A
/// change to one should be repeated in all of them, or they will start to behave differently.
/// </summary>
public class StringSourceConverter01 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
/// <summary>
/// Same rule as StringSourceConverter01: string is accepted, and other source types follow the base
/// class.
/// </summary>
public class StringSourceConverter02 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
/// <summary>
/// Same as the converters above.
/// </summary>
public class StringSourceConverter03 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter04 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter05 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter06 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter07 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter08 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter09 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter10 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter11 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter12 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
/// <summary>
/// Same as the converters above. The return value depends only on source_type, and context is never
/// read.
/// </summary>
public class StringSourceConverter13 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

public class StringSourceConverter14 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

public class StringSourceConverter15 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter16 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

public class StringSourceConverter17 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter18 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter19 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter20 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter21 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter22 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}

/// <summary>
/// Same as the converters above. It keeps no state, so one instance can serve any number of
/// properties.
/// </summary>
public class StringSourceConverter23 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter24 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter25 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}


public class StringSourceConverter26 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter27 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter28 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter29 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter30 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter31 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
public class StringSourceConverter32 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
/// <summary>
/// Last of the identical string-accepting converters. A new numbered converter would need the same
/// body to match the others.
/// </summary>
public class StringSourceConverter33 : TypeConverter
{
  [return: MarshalAs(UnmanagedType.U1)]
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type source_type)
  {
    bool CanConvert;
    if (source_type == typeof(string) || base.CanConvertFrom(source_type))
      CanConvert = true;
    else
      CanConvert = false;
    return CanConvert;
  }
}
