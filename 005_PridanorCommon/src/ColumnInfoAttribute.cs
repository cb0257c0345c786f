using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pridanor.Common
{
    /// <summary>
    /// Marks a property as a data column (e.g. a patient field that can be displayed); Name defaults to the
    /// property's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ColumnInfoAttribute : Attribute
    {
        public ColumnInfoAttribute()
        {
        }

        public ColumnInfoAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// The property the attribute stands on; set by GetColumnInfo.
        /// </summary>
        public PropertyDescriptor PropertyDescriptor { get; private set; }

        /// <summary>
        /// The columns of a type: one attribute for each property marked with ColumnInfo, in declaration order.
        /// </summary>
        public static ColumnInfoAttribute[] GetColumnInfo(Type type)
        {
            List<ColumnInfoAttribute> columns = new List<ColumnInfoAttribute>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type))
            {
                ColumnInfoAttribute attribute = property.Attributes[typeof(ColumnInfoAttribute)] as ColumnInfoAttribute;
                if (attribute != null)
                {
                    ColumnInfoAttribute column = new ColumnInfoAttribute(string.IsNullOrEmpty(attribute.Name) ? property.Name : attribute.Name);
                    column.PropertyDescriptor = property;
                    columns.Add(column);
                }
            }
            return columns.ToArray();
        }
    }
}
