// Stand-in for Xamarin.Forms BindableObject, BindableProperty and Binding: objects that hold their property values,
// raise PropertyChanged, and take {Binding} values from their BindingContext (or an explicit Source).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public bool IsAttached { get; private set; }
        internal string Key { get { return IsAttached ? DeclaringType.Name + "." + PropertyName : PropertyName; } }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
            {
                defaultValue = Activator.CreateInstance(returnType);
            }
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue,
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            var p = Create(propertyName, returnType, declaringType, defaultValue);
            p.IsAttached = true;
            return p;
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, BindingExpression> bindings = new Dictionary<string, BindingExpression>();
        object bindingContext;
        internal bool bindingContextSet;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                bindingContextSet = true;
                SetBindingContext(value);
            }
        }

        internal void SetBindingContext(object value)
        {
            if (ReferenceEquals(bindingContext, value))
            {
                return;
            }
            bindingContext = value;
            foreach (var b in new List<BindingExpression>(bindings.Values))
            {
                if (b.Binding.Source == null)
                {
                    b.Apply();
                }
            }
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Plain properties of the stand-in elements keep their values here, under their own name.
        internal T GetField<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            object v;
            return values.TryGetValue(name, out v) ? (T)v : defaultValue;
        }

        internal bool SetField<T>(T value, [CallerMemberName] string name = null)
        {
            object old;
            if (!values.TryGetValue(name, out old))
            {
                old = CurrentValue(name);
            }
            if (Equals(old, value))
            {
                return false;
            }
            values[name] = value;
            OnPropertyChanged(name);
            return true;
        }

        // The value a property shows before it is first set (its default).
        object CurrentValue(string name)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.CanRead && p.GetIndexParameters().Length == 0)
                {
                    return p.GetValue(this);
                }
            }
            return null;
        }

        public object GetValue(BindableProperty property)
        {
            object v;
            if (values.TryGetValue(property.Key, out v))
            {
                return v;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            if (Equals(old, value))
            {
                return;
            }
            values[property.Key] = value;
            // Only PropertyChanged is raised here; Xamarin.Forms also raises PropertyChanging
            // before the new value is stored.
            OnPropertyChanged(property.PropertyName);
        }

        /// <summary>
        /// Bindings are keyed by the target's property name and written by reflection here, whereas
        /// the public Xamarin.Forms SetBinding takes a BindableProperty.
        /// </summary>
        internal void SetBinding(string targetName, Binding binding, BindableProperty property = null)
        {
            RemoveBinding(targetName);
            var e = new BindingExpression(this, targetName, property, binding);
            bindings[targetName] = e;
            e.Apply();
        }

        void RemoveBinding(string targetName)
        {
            BindingExpression e;
            if (bindings.TryGetValue(targetName, out e))
            {
                e.Unsubscribe();
                bindings.Remove(targetName);
            }
        }
    }

    /// <summary>
    /// Only Path, Converter and Source exist in this stub, so there is no Mode, ConverterParameter
    /// or StringFormat, and values flow only from source to target. Xamarin.Forms also supports
    /// two-way and one-way-to-source bindings.
    /// </summary>
    public sealed class Binding
    {
        public const string SelfPath = ".";

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object Source { get; set; }
    }

    // One binding applied to one target property: follows the path on the source, listening to INotifyPropertyChanged on each step.
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly string targetName;
        readonly BindableProperty targetProperty;
        public readonly Binding Binding;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();

        public BindingExpression(BindableObject target, string targetName, BindableProperty targetProperty, Binding binding)
        {
            this.target = target;
            this.targetName = targetName;
            this.targetProperty = targetProperty;
            Binding = binding;
        }

        public void Unsubscribe()
        {
            foreach (var n in listened)
            {
                n.PropertyChanged -= OnSourceChanged;
            }
            listened.Clear();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            Apply();
        }

        public void Apply()
        {
            Unsubscribe();
            object value = Binding.Source ?? target.BindingContext;
            if (value == null)
            {
                return;
            }
            var path = Binding.Path;
            if (!string.IsNullOrEmpty(path) && path != Binding.SelfPath)
            {
                // The path is split on dots only, so an indexer step such as Items[0], which
                // Xamarin.Forms accepts, is read here as a member of that literal name and gives
                // null.
                foreach (var part in path.Split('.'))
                {
                    if (value == null)
                    {
                        break;
                    }
                    var n = value as INotifyPropertyChanged;
                    if (n != null)
                    {
                        n.PropertyChanged += OnSourceChanged;
                        listened.Add(n);
                    }
                    value = ReadMember(value, part.Trim());
                }
            }
            var targetType = TargetType();
            if (Binding.Converter != null)
            {
                // The converter always gets a null parameter here, since this Binding has no
                // ConverterParameter.
                value = Binding.Converter.Convert(value, targetType, null, CultureInfo.CurrentUICulture);
            }
            SetTarget(XamlValues.ConvertTo(value, targetType, targetName));
        }

        static object ReadMember(object obj, string name)
        {
            var type = obj.GetType();
            var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.GetIndexParameters().Length == 0)
            {
                return p.GetValue(obj);
            }
            var f = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (f != null)
            {
                return f.GetValue(obj);
            }
            // A JObject's keys are read as if they were members here. Xamarin.Forms reflects only
            // over the object's own properties for a plain path step.
            var j = obj as Newtonsoft.Json.Linq.JObject;
            if (j != null)
            {
                var t = j[name];
                return t is Newtonsoft.Json.Linq.JValue ? ((Newtonsoft.Json.Linq.JValue)t).Value : t;
            }
            return null;
        }

        Type TargetType()
        {
            var p = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (p != null)
            {
                return p.PropertyType;
            }
            return targetProperty != null ? targetProperty.ReturnType : typeof(object);
        }

        void SetTarget(object value)
        {
            var p = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.CanWrite)
            {
                p.SetValue(target, value);
            }
            else if (targetProperty != null)
            {
                target.SetValue(targetProperty, value);
            }
        }
    }
}
