/*
 * Extension methods that turn loosely typed values, such as DataTable cells, into typed values,
 * and DataTable rows into typed lists. ToInt, ToModel and ToCollection all go through the private
 * ChangeType, which maps null and DBNull to a default, unwraps Nullable types and picks a
 * conversion for the target type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace JALNOREL.Common.Extension
{
    public static class Extensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsGuid(this string value)
        {
            Guid guid;
            // TryParse does not throw; a null or malformed string returns false.
            return Guid.TryParse(value, out guid);
        }

        public static int ToInt(this object value)
        {
            // Null or DBNull gives 0, and "12" becomes 12. A non-numeric string throws
            // FormatException.
            return value.ToModel<int>();
        }

        /// <summary>
        /// Converts a value to T; null and DBNull give default(T).
        /// </summary>
        public static T ToModel<T>(this object value)
        {
            return (T)ChangeType(value, typeof(T));
        }

        /// <summary>
        /// A class T (other than string) gets its settable properties filled from the columns of
        /// the same name, compared without case; any other T takes the first column of each row.
        /// DBNull gives the default value.
        /// </summary>
        public static List<T> ToCollection<T>(this DataTable table)
        {
            var type = typeof(T);
            // Value types and string read only column 0 of each row.
            if (!type.IsClass || type == typeof(string))
            {
                return table.Rows.Cast<DataRow>().Select(r => r[0].ToModel<T>()).ToList();
            }
            var properties = type.GetProperties().Where(p => p.CanWrite).ToList();
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                // T needs a public parameterless constructor.
                var item = Activator.CreateInstance<T>();
                foreach (DataColumn column in table.Columns)
                {
                    // Columns with no matching property are skipped. Properties with no matching
                    // column keep the values the constructor gave them.
                    var property = properties.FirstOrDefault(p => string.Equals(p.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (property != null)
                    {
                        property.SetValue(item, ChangeType(row[column], property.PropertyType));
                    }
                }
                list.Add(item);
            }
            return list;
        }

        private static object ChangeType(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                // int? gives null, because an empty Nullable boxes to null; int gives 0.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            // A non-null value converts to the underlying type, so "5" for int? becomes 5.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(Guid))
            {
                // Guid is not IConvertible, so it is parsed from the value's string form; a
                // malformed string throws FormatException.
                return new Guid(value.ToString());
            }
            if (type.IsEnum)
            {
                // Enum.ToObject takes integral values; a string name throws ArgumentException.
                return Enum.ToObject(type, value);
            }
            // With the invariant culture, "1.5" reads as 1.5 whatever the server's culture.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
