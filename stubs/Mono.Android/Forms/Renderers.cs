// Stand-in for Xamarin.Forms.Platform.Android's renderer and effect bases (ElementChangedEventArgs,
// VisualElementRenderer, ViewRenderer, EntryRenderer, PageRenderer, CellRenderer, ViewCellRenderer,
// PlatformEffect). Nothing renders on this phone: no renderer is ever created for a page; these
// bases exist so the app's renderers and effect compile and are registered. A renderer given an
// element keeps it, tells its subclass through OnElementChanged, and keeps its native view in step.
using System;
using System.ComponentModel;
using AView = Android.Views.View;
using Context = Android.Content.Context;
using ViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IRegisterable where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                Enabled = Element.IsEnabled;
        }

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>The native text field of an Entry.</summary>
    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new FormsEditText(Context));
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null && Control.Text != (Element.Text ?? ""))
                Control.Text = Element.Text;
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    public abstract class CellRenderer : IRegisterable
    {
        AView view;

        protected Cell Cell { get; private set; }

        /// <summary>The native view of a cell of a list: the subclass makes it, then follows the cell's changes.</summary>
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            if (Cell != null)
                Cell.PropertyChanged -= OnCellPropertyChanged;
            Cell = item;
            Cell.PropertyChanged += OnCellPropertyChanged;
            view = GetCellCore(item, convertView, parent, context);
            return view;
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) =>
            convertView ?? new ViewGroup(context) { Enabled = item.IsEnabled };

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == Cell.IsEnabledProperty.PropertyName && view != null)
                view.Enabled = ((Cell)sender).IsEnabled;
        }
    }

    /// <summary>The renderer of a ViewCell: a cell renderer whose view is the cell's Forms view.</summary>
    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }
}
