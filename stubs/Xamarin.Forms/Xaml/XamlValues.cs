// Part of the Xamarin.Forms XAML stand-in: turns attribute text (and bound values) into property values:
// colours, thickness, layout options, grid lengths and definitions, enums, numbers, named font sizes, image sources, ...
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    static class XamlValues
    {
        public static object ConvertTo(object value, Type type, string propertyName)
        {
            if (type == null || type == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var s = value as string;
            if (s != null)
            {
                return FromString(s, type, propertyName);
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            var implicitOp = FindImplicit(type, value.GetType());
            if (implicitOp != null)
            {
                return implicitOp.Invoke(null, new[] { value });
            }
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
            {
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return value;
        }

        static MethodInfo FindImplicit(Type target, Type source)
        {
            foreach (var t in new[] { target, source })
            {
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsAssignableFrom(source))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        static double[] Numbers(string s)
        {
            return s.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        public static object FromString(string s, Type type, string propertyName)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object))
            {
                return s;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, s.Trim(), true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(s.Trim());
            }
            if (type == typeof(double))
            {
                double d;
                if (double.TryParse(s, NumberStyles.Float, inv, out d))
                {
                    return d;
                }
                NamedSize named;
                if (Enum.TryParse(s.Trim(), true, out named))
                {
                    return Device.GetNamedSize(named, typeof(Label));
                }
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return System.Convert.ChangeType(s.Trim(), type, inv);
            }
            if (type == typeof(Color))
            {
                var t = s.Trim();
                var f = typeof(Color).GetField(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                // A name that matches no field here, such as a colour name this stub lacks, goes
                // to FromHex and so gives Color.Default rather than an error; Xamarin.Forms knows
                // every named colour and throws for unknown text.
                return f != null ? f.GetValue(null) : Color.FromHex(t);
            }
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                return GridLength.Parse(s);
            }
            if (type == typeof(RowDefinitionCollection))
            {
                var c = new RowDefinitionCollection();
                c.AddRange(s.Split(',').Select(p => new RowDefinition(GridLength.Parse(p))));
                return c;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var c = new ColumnDefinitionCollection();
                c.AddRange(s.Split(',').Select(p => new ColumnDefinition(GridLength.Parse(p))));
                return c;
            }
            if (type == typeof(Font))
            {
                return Font.SystemFontOfSize((double)FromString(s, typeof(double), "FontSize"));
            }
            if (type == typeof(Uri))
            {
                return new Uri(s, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(s, inv);
            }
            if (type == typeof(Type))
            {
                return Type.GetType(s);
            }
            // LayoutOptions, Keyboard, Easing and the like: a static member of the type named by the text.
            var name = s.Trim();
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field != null && type.IsAssignableFrom(field.FieldType))
            {
                return field.GetValue(null);
            }
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            if (prop != null && type.IsAssignableFrom(prop.PropertyType))
            {
                return prop.GetValue(null);
            }
            var op = FindImplicit(type, typeof(string));
            if (op != null)
            {
                return op.Invoke(null, new object[] { s });
            }
            throw new XamlParseException("Cannot convert \"" + s + "\" to " + type.FullName + (propertyName == null ? "" : " for " + propertyName));
        }
    }
}
