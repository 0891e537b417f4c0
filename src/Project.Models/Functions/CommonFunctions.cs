using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;

namespace Project.Models.Functions
{
    public class CommonFunctions
    {
        /// <summary>
        /// Maps the rows of the current result set to objects: columns matched to properties by name,
        /// DBNull skipped, values converted to the property's type. The reader stays open.
        /// </summary>
        public List<T> DataReaderMapToList<T>(IDataReader dr)
        {
            List<T> list = new List<T>();
            // Matching ignores case; when several properties share a name, the first writable one
            // is kept.
            Dictionary<string, PropertyInfo> props = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                if (prop.CanWrite && !props.ContainsKey(prop.Name))
                    props[prop.Name] = prop;
            }
            while (dr.Read())
            {
                // T needs a public parameterless constructor.
                T obj = Activator.CreateInstance<T>();
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    PropertyInfo prop;
                    // Unmatched columns and NULLs are skipped, so those properties keep their
                    // defaults.
                    if (!props.TryGetValue(dr.GetName(i), out prop) || dr.IsDBNull(i))
                        continue;
                    Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    object value = dr.GetValue(i);
                    // A time column read as DateTime keeps only its time of day.
                    if (type == typeof(TimeSpan) && value is DateTime)
                        value = ((DateTime)value).TimeOfDay;
                    else if (type == typeof(string))
                        value = Convert.ToString(value);
                    else if (type.IsEnum)
                        value = Enum.ToObject(type, value);
                    else if (!type.IsInstanceOfType(value))
                        value = Convert.ChangeType(value, type);
                    prop.SetValue(obj, value, null);
                }
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// The connection string of that name in the configuration
        /// </summary>
        public string getSQLConnect(string name)
        {
            // An unknown name makes the indexer return null, so this throws
            // NullReferenceException.
            return ConfigurationManager.ConnectionStrings[name].ConnectionString;
        }

        /// <summary>
        /// The second Saturday of the month
        /// </summary>
        public DateTime GetSecondSatruday(int month, int year)
        {
            DateTime first = new DateTime(year, month, 1);
            // Days to the first Saturday. Example: the 1st is a Wednesday (3), so (6-3+7)%7 = 3,
            // the first Saturday is the 4th and the result is the 11th.
            int toSaturday = ((int)DayOfWeek.Saturday - (int)first.DayOfWeek + 7) % 7;
            return first.AddDays(toSaturday + 7);
        }
    }
}
