/*
 * Attribute that marks a property with a connection-string property name and a default value, both
 * set by the constructor and read-only afterwards.
 */
using System;

namespace SELVEREN.Common.Data.SqlCe
{
    /// <summary>
    /// Only properties can carry this attribute, and because AllowMultiple defaults to false, each
    /// property holds at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class SqlCeConnectionStringPropertyAttribute : Attribute
    {
        public SqlCeConnectionStringPropertyAttribute(string propertyName, object defaultProperyValue)
        {
            PropertyName = propertyName;
            DefaultPropertyValue = defaultProperyValue;
        }

        public string PropertyName { get; private set; }

        public object DefaultPropertyValue { get; private set; }
    }
}
