// Stand-in for Xamarin.Forms, the UI framework: the views, layouts, lists, cells and gestures that SELTAVO builds its pages from.
// What a user does goes through public members: click a button, type into Text, toggle a switch, pick an index, select an item,
// use a cell's context action, pull to refresh, pinch. Nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = new BindableProperty(nameof(IsVisible));

        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double Scale { get; set; } = 1;
        public Color BackgroundColor { get; set; }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get; set; }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
        internal AbsoluteLayoutFlags LayoutFlags;
        internal Rectangle LayoutBounds;
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = new BindableProperty(nameof(Text));

        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color TextColor { get; set; }
    }

    public class Entry : View
    {
        public string Text { get; set; }
        public bool IsPassword { get; set; }
    }

    public class Editor : View
    {
        public string Text { get; set; }
        public Keyboard Keyboard { get; set; }
        public Color TextColor { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double BorderWidth { get; set; }
        public event EventHandler Clicked;

        // A user taps the button.
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ToggledEventArgs : EventArgs
    {
        public bool Value { get; }
        public ToggledEventArgs(bool value) { Value = value; }
    }

    public class Switch : View
    {
        bool isToggled;
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => isToggled;
            set
            {
                if (isToggled == value) return;
                isToggled = value;
                Toggled?.Invoke(this, new ToggledEventArgs(value));
            }
        }
    }

    public class Picker : View
    {
        int selectedIndex = -1;
        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        public event EventHandler SelectedIndexChanged;

        public Picker()
        {
            items.CollectionChanged += (sender, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) SelectedIndex = -1; };
        }

        public string Title { get; set; }
        public IList<string> Items => items;

        public int SelectedIndex
        {
            get => selectedIndex;
            // Any index is stored as given, even one past the items; Xamarin.Forms coerces
            // SelectedIndex to lie between -1 and the last item's index.
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public abstract class WebViewSource { }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    public class ContentView : View
    {
        View content;

        public View Content
        {
            get => content;
            set { content = value; Adopt(value); }
        }

        internal override IEnumerable<BindableObject> ChildObjects() { if (content != null) yield return content; }
    }

    public class ScrollView : ContentView { }

    public class Layout : View
    {
        public Layout() { Children = new ElementList<View>(this); }

        public IList<View> Children { get; }
        public Thickness Padding { get; set; }

        internal override IEnumerable<BindableObject> ChildObjects() => Children;
    }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class AbsoluteLayout : Layout
    {
        public const double AutoSize = -1;
        /// <summary>
        /// Both setters cast to View, so any other bindable object throws InvalidCastException
        /// here; in Xamarin.Forms they set attached properties that any bindable object can hold.
        /// </summary>
        public static void SetLayoutFlags(BindableObject view, AbsoluteLayoutFlags flags) => ((View)view).LayoutFlags = flags;
        public static void SetLayoutBounds(BindableObject view, Rectangle bounds) => ((View)view).LayoutBounds = bounds;
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandParameterProperty = new BindableProperty(nameof(CommandParameter));

        public string Text { get; set; }
        public bool IsDestructive { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;

        // A user picks the action from the cell's context menu.
        public void Activate() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Cell : Element
    {
        public Cell() { ContextActions = new ElementList<MenuItem>(this); }

        public IList<MenuItem> ContextActions { get; }

        internal override IEnumerable<BindableObject> ChildObjects() => ContextActions;
    }

    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set { view = value; Adopt(value); }
        }

        internal override IEnumerable<BindableObject> ChildObjects() => base.ChildObjects().Append(view).Where(child => child != null);
    }

    public class DataTemplate
    {
        readonly Type type;
        public DataTemplate(Type type) { this.type = type; }
        public object CreateContent() => Activator.CreateInstance(type);
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; }
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
    }

    // Makes a cell from ItemTemplate for each item of ItemsSource, the item as its BindingContext, and follows a source that tells of its changes.
    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        object selectedItem;
        IReadOnlyList<Cell> cells = new List<Cell>();

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged changing) changing.CollectionChanged += SourceChanged;
                MakeCells();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; MakeCells(); }
        }

        public IReadOnlyList<Cell> Cells => cells;
        public bool IsPullToRefreshEnabled { get; set; }
        public bool IsRefreshing { get; set; }

        // A user selects a row.
        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value)) return;
                selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        // A user pulls the list down.
        public void BeginRefresh()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void EndRefresh() => IsRefreshing = false;

        /// <summary>
        /// Any change to the collection rebuilds every cell and drops the old ones, while
        /// Xamarin.Forms updates only the cells of the items that changed.
        /// </summary>
        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => MakeCells();

        void MakeCells()
        {
            var made = new List<Cell>();
            if (itemsSource != null && itemTemplate != null)
            {
                foreach (var item in itemsSource)
                {
                    var cell = (Cell)itemTemplate.CreateContent();
                    Adopt(cell);
                    cell.BindingContext = item;
                    made.Add(cell);
                }
            }
            cells = made;
        }

        internal override IEnumerable<BindableObject> ChildObjects() => cells;
    }

    public interface IGestureRecognizer { }

    public enum GestureStatus { Started, Running, Completed }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public GestureStatus Status { get; }
        public double Scale { get; }
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale) { Status = status; Scale = scale; }
    }

    public class PinchGestureRecognizer : IGestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;

        // A user pinches the view: the fingers move apart (scale above 1) or together (below 1).
        public void SendPinch(View view, double scale)
        {
            PinchUpdated?.Invoke(view, new PinchGestureUpdatedEventArgs(GestureStatus.Started, 1));
            // The whole pinch arrives as one Running update; on a device many Running updates
            // come, each Scale being the change since the previous update, so a handler that
            // multiplies them gets the same total either way.
            PinchUpdated?.Invoke(view, new PinchGestureUpdatedEventArgs(GestureStatus.Running, scale));
            PinchUpdated?.Invoke(view, new PinchGestureUpdatedEventArgs(GestureStatus.Completed, 1));
        }
    }
}
