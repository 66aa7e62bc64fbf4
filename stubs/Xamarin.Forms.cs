// Stand-in for Xamarin.Forms and its Android platform: resources, colours, the application, the Entry and
// Picker controls and the renderers registered with ExportRenderer. Pages are not rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public readonly struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color White => new Color(1, 1, 1, 1);
        public static Color Black => new Color(0, 0, 0, 1);

        /// <summary>Parses RGB, ARGB, RRGGBB or AARRGGBB, with or without '#'.</summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length is 3 or 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }

            var argb = uint.Parse(hex, NumberStyles.HexNumber);
            var alpha = hex.Length == 8 ? (argb >> 24) / 255.0 : 1;
            return new Color(((argb >> 16) & 0xFF) / 255.0, ((argb >> 8) & 0xFF) / 255.0, (argb & 0xFF) / 255.0, alpha);
        }

        public string ToHex() => $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";

        public override string ToString() => ToHex();
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public int Count => _values.Count;

        public void Add(string key, object value) => _values.Add(key, value);

        /// <summary>Looks in this dictionary, then in the merged ones, the last merged first.</summary>
        public bool TryGetValue(string key, out object value)
        {
            if (_values.TryGetValue(key, out value))
            {
                return true;
            }

            foreach (var dictionary in MergedDictionaries.Reverse())
            {
                if (dictionary.TryGetValue(key, out value))
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Device
    {
        public const string Android = "Android";

        /// <summary>
        /// This is always "Android" in this stub, whereas Xamarin.Forms reports the platform it
        /// actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
    }

    public class Element { }

    public class VisualElement : Element { }

    public class View : VisualElement { }

    public class Entry : View { }

    public class Picker : View { }

    public class Application : Element
    {
        private ResourceDictionary _resources;

        public static Application Current { get; set; }

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }
    }

    /// <summary>Registers a renderer: the first type is the element's, the second the renderer's.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            ElementType = handler;
            RendererType = target;
        }

        public Type ElementType { get; }
        public Type RendererType { get; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        internal static global::Android.Content.Context Context { get; private set; }

        /// <summary>
        /// Only records the context and the initialized flag. Xamarin.Forms also registers
        /// renderers and sets up the platform here.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;
    using global::Android.Widget;

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Makes the application the current one and starts it.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application) => Xamarin.Forms.Application.Current = application;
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

    public interface IVisualElementRenderer
    {
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TElement, TControl> : IVisualElementRenderer
        where TElement : View where TControl : global::Android.Views.View
    {
        public TElement Element { get; private set; }

        public TControl Control { get; private set; }

        public global::Android.Views.View View => Control;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            Control ??= CreateNativeControl();
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected abstract TControl CreateNativeControl();

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Forms.Context);
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        protected override EditText CreateNativeControl() => new EditText(Forms.Context);
    }

    public static class Platform
    {
        /// <summary>Creates the renderer that an assembly exports for the element's type and gives it the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // The context argument is ignored, and the native control is made with Forms.Context.
            // If no assembly exports a renderer for the element's exact type, Last throws, whereas
            // Xamarin.Forms falls back to a default renderer.
            var rendererType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetCustomAttributes(typeof(ExportRendererAttribute), false).Cast<ExportRendererAttribute>())
                .Last(attribute => attribute.ElementType == element.GetType()).RendererType;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, nonPublic: true);
            renderer.SetElement(element);
            return renderer;
        }
    }
}
