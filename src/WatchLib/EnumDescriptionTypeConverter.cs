/*
 * Gives enum values display text: a member with a Description attribute converts to string as that
 * text, and everything else goes to EnumConverter.
 */
namespace WatchLib;

using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Shows an enum member as the text of its Description attribute.
/// </summary>
public class EnumDescriptionTypeConverter : EnumConverter {
    public EnumDescriptionTypeConverter(Type type) : base(type) {
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType) {
        if (destinationType == typeof(string) && value != null) {
            // A flags combination or an undefined number names no single field, so GetField
            // returns null and the base converter handles it.
            var description = value.GetType().GetField(value.ToString()!)?.GetCustomAttribute<DescriptionAttribute>();
            if (description != null) {
                return description.Description;
            }
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}
