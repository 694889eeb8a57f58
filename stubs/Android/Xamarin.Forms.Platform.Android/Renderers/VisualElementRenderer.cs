// Stand-in for the renderer base classes of Xamarin.Forms.Platform.Android (VisualElementRenderer,
// FrameRenderer, ElementChangedEventArgs, ColorExtensions) and Xamarin.Forms.ExportRendererAttribute:
// a renderer follows its element's changes; RendererHost gives the shown elements their exported renderers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Handler = handler;
            Target = target;
        }

        internal Type Handler { get; }

        internal Type Target { get; }
    }
}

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

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// Unlike the platform's renderer, this one is no Android view and builds no native view;
    /// SetElement only moves the PropertyChanged subscription to the new element and raises
    /// OnElementChanged.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : Java.Lang.Object, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
        }
    }

    /// <summary>
    /// Draws nothing: no background, border, corner or shadow is applied, unlike the platform's
    /// FrameRenderer.
    /// </summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

    /// <summary>
    /// Host: what the page renderers do for the pages on screen. Show lets every page shown appear
    /// (a flyout page shows its flyout and detail, a navigation or tabbed page its current page, a
    /// modal page covers the pages under it) and those no longer shown disappear; AttachRenderers
    /// creates, for the elements whose type (or a base type) an assembly exports a renderer for,
    /// that renderer (once per element).
    /// </summary>
    public static class RendererHost
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static List<Page> shownPages = new List<Page>();

        public static void Show(Page mainPage, Context context)
        {
            var shown = new List<Page>();
            void Visit(Page page)
            {
                if (page == null || shown.Contains(page))
                    return;
                shown.Add(page);
                switch (page)
                {
                    case FlyoutPage flyout:
                        Visit(flyout.Flyout);
                        Visit(flyout.Detail);
                        break;
                    case NavigationPage navigation:
                        Visit(navigation.CurrentPage);
                        break;
                    case TabbedPage tabs:
                        Visit(tabs.CurrentPage);
                        break;
                    case CarouselPage carousel:
                        Visit(carousel.CurrentPage);
                        break;
                }
            }
            Visit(mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage);
            foreach (var page in shownPages.Where(p => !shown.Contains(p)).Reverse())
                page.SendDisappearing();
            shownPages = shown;
            foreach (var page in shown)
            {
                page.SendAppearing();
                AttachRenderers(page, context);
            }
        }

        static readonly ConditionalWeakTable<Cell, ListView> appeared = new ConditionalWeakTable<Cell, ListView>();

        /// <summary>The rows of a list appear once each, as the list's adapter raises it when it makes their views.</summary>
        static void ShowRows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var cells = list.IsGroupingEnabled ? Enumerable.Range(0, rows.Count).SelectMany(g => rows.GetGroup(g)) : rows;
            foreach (var cell in cells.ToList())
            {
                // A cell appears once for as long as it lives and never disappears here, where the
                // platform's adapter also raises ItemDisappearing when a row leaves the screen.
                if (appeared.TryGetValue(cell, out _))
                    continue;
                appeared.Add(cell, list);
                list.SendCellAppearing(cell);
            }
        }

        static readonly ConditionalWeakTable<CarouselView, object> scrolled = new ConditionalWeakTable<CarouselView, object>();

        /// <summary>A carousel scrolls to the page asked for and its position and current item follow, as its renderer does.</summary>
        static void FollowScrolls(CarouselView carousel)
        {
            if (scrolled.TryGetValue(carousel, out _))
                return;
            scrolled.Add(carousel, null);
            carousel.ScrollToRequested += (sender, e) =>
            {
                var items = carousel.ItemsSource as System.Collections.IList;
                // The move is immediate whatever e.IsAnimated says, and it is made only when
                // ItemsSource is an IList.
                var index = e.Mode == ScrollToMode.Position ? e.Index : items?.IndexOf(e.Item) ?? -1;
                if (index < 0 || items == null || index >= items.Count)
                    return;
                carousel.Position = index;
                carousel.CurrentItem = items[index];
            };
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        static Dictionary<Type, Type> exported;

        public static void AttachRenderers(Element root, Context context)
        {
            if (exported == null || exported.Count == 0)
            {
                exported = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => a.GetCustomAttributes<ExportRendererAttribute>())
                    .GroupBy(a => a.Handler)
                    .ToDictionary(g => g.Key, g => g.Last().Target);
            }
            if (exported.Count == 0 || root == null)
                return;
            var pending = new Stack<Element>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var element = pending.Pop();
                foreach (var child in ((IElementController)element).LogicalChildren)
                    pending.Push(child);
                if (element is ListView list)
                    ShowRows(list);
                if (element is CarouselView carousel)
                    FollowScrolls(carousel);
                if (!(element is VisualElement visual) || renderers.TryGetValue(visual, out _))
                    continue;
                var type = visual.GetType();
                while (type != null && !exported.ContainsKey(type))
                    type = type.BaseType;
                if (type == null)
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(exported[type], context);
                renderers.Add(visual, renderer);
                renderer.SetElement(visual);
            }
        }
    }
}
