// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity (loads the app and shows its MainPage,
// on pause hides its pages and sends the app to sleep, on resume wakes it and shows them again), the renderer
// base classes the app's custom renderers derive from, and Xamarin.Forms.ExportRendererAttribute that names them.
using System;
using System.ComponentModel;
using Android.Content;
using GroupDiscount.Stubs;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            ViewType = handler;
            RendererType = target;
        }
        public Type ViewType { get; }
        public Type RendererType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        Application application;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            application.SendStart();
            PageTracker.Start(application);
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            PageTracker.Pause(true);
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                application?.SendResume();
                PageTracker.Pause(false);
            }
            paused = false;
        }
    }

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
    /// The renderer derives only from Java.Lang.Object in this stub, unlike Xamarin.Forms on
    /// Android, where it is an Android view group that holds its native control.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : Java.Lang.Object, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) { Context = context; }

        public Context Context { get; }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged;
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }
        /// <summary>
        /// This stub only stores the control, unlike Xamarin.Forms on Android, where
        /// SetNativeControl also adds the control to the renderer as its child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }
}
