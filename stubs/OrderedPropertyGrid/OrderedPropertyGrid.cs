// Stand-in for the OrderedPropertyGrid library (served by no registry), written from its callers:
// PropertySorter orders a class's grid rows by their PropertyOrder attribute.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace OrderedPropertyGrid
{
    /// <summary>
    /// Gives a property its place among the rows of the grid; rows without one come last.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    /// <summary>
    /// Type converter that hands the grid the properties sorted by PropertyOrderAttribute.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value, attributes, true);
            List<KeyValuePair<int, string>> ordered = new List<KeyValuePair<int, string>>();
            foreach (PropertyDescriptor property in properties)
            {
                PropertyOrderAttribute order = (PropertyOrderAttribute)property.Attributes[typeof(PropertyOrderAttribute)];
                ordered.Add(new KeyValuePair<int, string>(order == null ? int.MaxValue : order.Order, property.Name));
            }
            ordered.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : string.CompareOrdinal(a.Value, b.Value));
            List<string> names = new List<string>();
            foreach (KeyValuePair<int, string> pair in ordered)
                names.Add(pair.Value);
            return properties.Sort(names.ToArray());
        }
    }
}
