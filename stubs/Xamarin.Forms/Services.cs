// Stand-in for Xamarin.Forms Device, DependencyService, MessagingCenter, Command and the tap gesture: Device runs on the
// text phone's one main thread (Xamarin.Forms.Internals.MainLoop) and reports Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This stub always reports Android, whatever machine it runs on, while Xamarin.Forms
        /// reports the platform it actually runs on.
        /// </summary>
        public static string RuntimePlatform
        {
            get { return Android; }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>();
            MainLoop.Post(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.StartTimer(interval, callback);
        }

        /// <summary>Opening an address outside the app: the phone shows it as a "link".</summary>
        public static void OpenUri(Uri uri)
        {
            Phone.Current?.Show("link", uri == null ? null : uri.ToString());
        }

        // Android's sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                default:
                    return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement == null ? null : targetElement.GetType());
        }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class
        {
            types[typeof(T)] = typeof(T);
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            types[typeof(T)] = typeof(TImpl);
        }

        public static T Get<T>() where T : class
        {
            lock (types)
            {
                Type impl;
                if (!types.TryGetValue(typeof(T), out impl))
                {
                    // A class registered by itself serves the interfaces it implements.
                    impl = types.Values.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                    if (impl == null)
                    {
                        return null;
                    }
                }
                object o;
                if (!instances.TryGetValue(typeof(T), out o))
                {
                    o = instances.Values.FirstOrDefault(i => i.GetType() == impl) ?? Activator.CreateInstance(impl);
                    instances[typeof(T)] = o;
                }
                return (T)o;
            }
        }
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public string Message;
            public Type SenderType;
            public Type ArgsType;
            public object Source;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        // A new phone (the text phone) starts with no subscribers.
        internal static void Clear()
        {
            lock (subscriptions)
            {
                subscriptions.Clear();
            }
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Deliver(typeof(TSender), null, sender, message, null);
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Deliver(typeof(TSender), typeof(TArgs), sender, message, args);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this stub does not reject a null subscriber or callback with
        /// ArgumentNullException, and Deliver does not reject a null sender.
        /// </summary>
        static void Add(object subscriber, string message, Type senderType, Type argsType, object source, Action<object, object> callback)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription
                {
                    Subscriber = new WeakReference(subscriber),
                    Message = message,
                    SenderType = senderType,
                    ArgsType = argsType,
                    Source = source,
                    Callback = callback,
                });
            }
        }

        static void Remove(object subscriber, string message, Type senderType, Type argsType)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Subscriber.Target == subscriber && s.Message == message && s.SenderType == senderType && s.ArgsType == argsType);
            }
        }

        static void Deliver(Type senderType, Type argsType, object sender, string message, object args)
        {
            List<Subscription> matching;
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
                matching = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType
                    && (s.Source == null || s.Source == sender)).ToList();
            }
            foreach (var s in matching)
            {
                s.Callback(sender, args);
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute)
        {
            this.execute = execute;
        }

        public Command(Action execute) : this(o => execute())
        {
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            this.canExecute = canExecute;
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
        }

        /// <summary>
        /// This stub has no ChangeCanExecute method, so CanExecuteChanged is never raised. In
        /// Xamarin.Forms, calling ChangeCanExecute raises it so bound controls query CanExecute
        /// again.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o)))
        {
        }

        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o)))
        {
        }

        /// <summary>
        /// Here a parameter of another type is converted with Convert.ChangeType in the invariant
        /// culture, so for Command&lt;int&gt; the string "3" becomes 3, and null becomes
        /// default(T). Xamarin.Forms does not convert: for a parameter that is not a T, or a null
        /// for a non-nullable value type, it skips execute and CanExecute gives false.
        /// </summary>
        static T Cast(object o)
        {
            if (o == null)
            {
                return default(T);
            }
            if (o is T)
            {
                return (T)o;
            }
            return (T)Convert.ChangeType(o, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; private set; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        // Bindable ({Binding} in item templates): the recognizer is a logical child of its view and takes its BindingContext.
        public ICommand Command { get { return GetField<ICommand>(); } set { SetField(value); } }
        public object CommandParameter { get { return GetField<object>(); } set { SetField(value); } }

        public event EventHandler Tapped;

        /// <summary>A person taps <paramref name="sender"/>, the view this recognizer is on: the Command, then Tapped.</summary>
        public void SendTapped(View sender)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public static class ViewExtensions
    {
        // Animations finish at once: the end value is set and the task completes (true = finished).
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(true);
        }
    }
}
