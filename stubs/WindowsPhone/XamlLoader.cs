// Stand-in for the Silverlight XAML parser: builds a component's elements from its .xaml file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Each element becomes the stand-in type of its name, the root being the component itself;
    /// an attribute that names an event wires the component's method of that name, the others
    /// set properties from their text; "Owner.Property" elements set that property, and other
    /// child elements go to the parent's children, items, buttons or content.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content" };

        /// <summary>
        /// Loads the file at path into the component.
        /// </summary>
        internal static void Load(object component, string path) => Build(XElement.Load(path), component, component);

        private static object Build(XElement element, object component, object target)
        {
            target ??= Activator.CreateInstance(typeof(XamlLoader).Assembly.GetExportedTypes().First(t => t.Name == element.Name.LocalName));
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "Class"))
            {
                var name = attribute.Name.LocalName;
                if (type.GetEvent(name) is { } e)
                {
                    var handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else
                {
                    var property = type.GetProperty(name);
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                    Set(target, type.GetProperty(child.Name.LocalName.Split('.')[1]), child.Elements(), component);
                else
                    Set(target, ContentProperties.Select(type.GetProperty).First(p => p != null), [child], component);
            }
            return target;
        }

        /// <summary>
        /// Adds the built elements to a list property, or sets the property to the one element.
        /// </summary>
        private static void Set(object target, PropertyInfo property, IEnumerable<XElement> elements, object component)
        {
            var values = elements.Select(e => Build(e, component, null));
            if (property.GetValue(target) is IList list)
                foreach (var value in values)
                    list.Add(value);
            else
                property.SetValue(target, values.Single());
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource))
                return new BitmapImage { UriSource = new Uri(text, UriKind.Relative) };
            return type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
