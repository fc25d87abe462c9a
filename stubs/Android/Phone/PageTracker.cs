// Stands in for what Xamarin.Forms' Android renderers do for pages and views: track which pages are on screen
// (MainPage, navigation stack, current tab, modals), send them Appearing/Disappearing outermost first, enable
// them for dialogs, and create the app's [ExportRenderer] renderers for the views shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GroupDiscount.Stubs
{
    static class PageTracker
    {
        static List<Page> shown = new List<Page>();
        static readonly HashSet<Page> hooked = new HashSet<Page>();
        static readonly ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        static List<ExportRendererAttribute> exports;
        static bool updating, again, paused;

        internal static void Start(Application app)
        {
            shown = new List<Page>();
            paused = false;
            hooked.Clear();
            exports = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>()).ToList();
            MainLoop.ItemRan -= Update;
            MainLoop.ItemRan += Update;
            app.ModalPushed += (s, e) => Update();
            app.ModalPopped += (s, e) => Update();
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Update(); };
            Update();
        }

        /// <summary>The pages on screen, outermost first (e.g. NavigationPage, TabbedPage, ContentPage).</summary>
        internal static List<Page> Chain()
        {
            var chain = new List<Page>();
            var root = Application.Current?.MainPage;
            var page = root?.Navigation.ModalStack.LastOrDefault() ?? root;
            while (page != null)
            {
                chain.Add(page);
                page = page is NavigationPage n ? n.CurrentPage
                    : page is MultiPage<Page> m ? m.CurrentPage
                    : page is FlyoutPage f ? f.Detail : null;
            }
            return chain;
        }

        /// <summary>The activity pauses or resumes: as Forms on Android does by default (SendDisappearingEventOnPause,
        /// SendAppearingEventOnResume), the pages on screen disappear, and appear again on resume.</summary>
        internal static void Pause(bool pause)
        {
            paused = pause;
            Update();
        }

        internal static void Update()
        {
            if (!MainLoop.IsMainThread) { MainLoop.Post(Update); return; } // e.g. MainPage set from a worker thread
            if (updating) { again = true; return; }
            updating = true;
            try
            {
                do
                {
                    again = false;
                    var old = shown;
                    shown = paused ? new List<Page>() : Chain();
                    foreach (var page in old.Where(p => !shown.Contains(p))) page.SendDisappearing();
                    foreach (var page in shown.Where(p => !old.Contains(p)))
                    {
                        Hook(page);
                        page.IsPlatformEnabled = true;
                        page.SendAppearing();
                    }
                    if (exports.Count > 0 && shown.Count > 0) CreateRenderers(shown[shown.Count - 1]);
                } while (again);
            }
            finally { updating = false; }
        }

        static void Hook(Page page)
        {
            if (!hooked.Add(page)) return;
            if (page is NavigationPage n)
            {
                n.Pushed += (s, e) => Update();
                n.Popped += (s, e) => Update();
                n.PoppedToRoot += (s, e) => Update();
            }
            if (page is MultiPage<Page> m) m.CurrentPageChanged += (s, e) => Update();
        }

        // As a renderer is made for every view of a page shown, visible or not.
        static void CreateRenderers(Element element)
        {
            if (!renderers.TryGetValue(element, out _) && element is VisualElement visual)
            {
                ExportRendererAttribute export = null;
                for (var type = element.GetType(); export == null && type != null; type = type.BaseType)
                    export = exports.LastOrDefault(x => x.ViewType == type);
                if (export != null)
                {
                    var ctor = export.RendererType.GetConstructor(new[] { typeof(Android.Content.Context) });
                    var renderer = (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { Forms.Context }) : Activator.CreateInstance(export.RendererType));
                    renderers.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) CreateRenderers(child);
        }
    }
}
