/*
 * Copies an object's public property values, keyed by name, into an ExpandoObject.
 */
using System.Dynamic;

namespace admin_web.Application.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// An ExpandoObject holding the object's public properties by name.
        /// </summary>
        public static ExpandoObject ToExpandoObject(this object value)
        {
            // ExpandoObject implements this dictionary interface, so each property is added
            // through its indexer and the same object is returned.
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var property in value.GetType().GetProperties())
            {
                expando[property.Name] = property.GetValue(value);
            }
            return (ExpandoObject)expando;
        }
    }
}
