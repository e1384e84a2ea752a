// Stand-in for Xamarin.Forms, the UI framework: bindings, the element tree, the value types, MessagingCenter and Device.
// A plain object model: nothing is laid out, measured or drawn; sizes, colours and fonts are stored values only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public BindableProperty(string propertyName) { PropertyName = propertyName; }
    }

    public sealed class Binding
    {
        public string Path { get; }
        public Binding(string path) { Path = path; }
    }

    // Holds a BindingContext, inherited down the tree unless set, and bindings by path that follow INotifyPropertyChanged.
    public class BindableObject : INotifyPropertyChanged
    {
        object bindingContext;
        bool contextSet;
        INotifyPropertyChanged source;
        readonly Dictionary<BindableProperty, string> bindings = new Dictionary<BindableProperty, string>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => bindingContext;
            set { contextSet = true; SetContext(value); }
        }

        internal void Inherit(object context)
        {
            if (!contextSet) SetContext(context);
        }

        void SetContext(object context)
        {
            if (Equals(context, bindingContext)) return;
            if (source != null) source.PropertyChanged -= SourceChanged;
            bindingContext = context;
            source = context as INotifyPropertyChanged;
            if (source != null) source.PropertyChanged += SourceChanged;
            foreach (var path in bindings.Values.Distinct().ToList()) Apply(path);
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            foreach (var child in ChildObjects()) child.Inherit(context);
        }

        internal virtual IEnumerable<BindableObject> ChildObjects() => Enumerable.Empty<BindableObject>();

        public void SetBinding(BindableProperty property, string path) => SetBinding(property, new Binding(path));

        public void SetBinding(BindableProperty property, Binding binding)
        {
            bindings[property] = binding.Path;
            Apply(binding.Path);
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e) => Apply(e.PropertyName);

        void Apply(string path)
        {
            foreach (var binding in bindings.Where(b => b.Value == path).ToList())
            {
                // A dotted path such as "A.B" finds no property in this stub and sets null,
                // whereas Xamarin.Forms follows each step of the path.
                object value = path == "." ? bindingContext : bindingContext?.GetType().GetProperty(path)?.GetValue(bindingContext);
                GetType().GetProperty(binding.Key.PropertyName).SetValue(this, value);
            }
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class Element : BindableObject
    {
        public Element Parent { get; internal set; }

        internal void Adopt(BindableObject child)
        {
            if (child == null) return;
            if (child is Element element) element.Parent = this;
            child.Inherit(BindingContext);
        }

        // What a driver walks to read a page: every element below this one, depth first.
        public IEnumerable<Element> Descendants()
        {
            foreach (var child in ChildObjects().OfType<Element>())
            {
                yield return child;
                foreach (var below in child.Descendants()) yield return below;
            }
        }
    }

    // A list whose items become children of its owner as they are added.
    public class ElementList<T> : Collection<T> where T : Element
    {
        readonly Element owner;
        internal ElementList(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
        }
    }

    public static class MessagingCenter
    {
        static readonly List<(object Subscriber, Type Sender, string Message, Action<object> Callback)> subscriptions = new List<(object, Type, string, Action<object>)>();

        /// <summary>
        /// Each subscriber and callback is held by a strong reference and a null subscriber is not
        /// rejected, unlike Xamarin.Forms, which keeps subscribers by weak reference and throws
        /// ArgumentNullException on a null subscriber.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            lock (subscriptions) subscriptions.Add((subscriber, typeof(TSender), message, sender => callback((TSender)sender)));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Action<object>> callbacks;
            lock (subscriptions) callbacks = subscriptions.Where(s => s.Sender == typeof(TSender) && s.Message == message).Select(s => s.Callback).ToList();
            foreach (var callback in callbacks) callback(sender);
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        /// <summary>
        /// This stub always reports Android, whatever machine it runs on, unlike Xamarin.Forms,
        /// which reports the platform actually running.
        /// </summary>
        public static string RuntimePlatform => Android;

        /// <summary>
        /// This stub gives fixed point sizes for every element type, whereas Xamarin.Forms asks the
        /// platform, so the real sizes vary by device and element.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                default: return 22;
            }
        }

        // There is one thread of the app's own here: the action runs at once.
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public abstract class ImageSource
    {
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = stream };
        /// <summary>
        /// In this stub a string always becomes a FileImageSource, whereas Xamarin.Forms turns an
        /// absolute URI string with a scheme other than file into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string file) => new FileImageSource { File = file };
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<Stream> Stream { get; set; }
    }

    public enum NamedSize { Small, Medium, Large }
    public enum FontAttributes { None, Bold }
    public enum StackOrientation { Vertical, Horizontal }
    public enum Aspect { AspectFit }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, PositionProportional = 3, All = 15 }

    public sealed class Keyboard
    {
        public static Keyboard Chat { get; } = new Keyboard();
    }

    public struct Color
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public Color(double r, double g, double b) { R = r; G = g; B = b; }
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color White => new Color(1, 1, 1);
        public static Color Red => new Color(1, 0, 0);
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
    }

    public struct Rectangle
    {
        public double X, Y, Width, Height;
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct LayoutOptions
    {
        public string Alignment { get; }
        public bool Expands { get; }
        LayoutOptions(string alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static LayoutOptions Center => new LayoutOptions("Center", false);
        public static LayoutOptions CenterAndExpand => new LayoutOptions("Center", true);
        public static LayoutOptions FillAndExpand => new LayoutOptions("Fill", true);
        public static LayoutOptions StartAndExpand => new LayoutOptions("Start", true);
    }
}
