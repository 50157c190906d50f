/*
 * Wraps JavaScriptSerializer to turn a JSON reply into an array of string-keyed dictionaries and
 * to read values out of them by key path. ParseJson gives a single object and an array of objects
 * the same array shape, and GetParamFromDictionary walks one entry of that array.
 */
namespace CyneRex.ArticleForge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Вспомогательный хелпер для работы с JSON
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Преобразует строку формата json в набор словарей, для упрощения дальнейшей работы.
        /// </summary>
        /// <param name="input">Строка в формате json</param>
        /// <returns>Массив словарей типа <see cref="Dictionary{TKey,TValue}"/></returns>
        public static Dictionary<string, object>[] ParseJson(string input)
        {
            Dictionary<string, object>[] data = null;
            if (input == null)
            {
                return null;
            }

            try
            {
                var serializer = new JavaScriptSerializer();
                var parse = serializer.Deserialize<object>(input);
                // Arrays keep only their object elements, so [{...}, 5] yields one dictionary,
                // while a single object is wrapped in a one-element array. A scalar root fails the
                // cast and returns null.
                if (parse is System.Collections.IList)
                {
                    var deserialize = parse as System.Collections.IList;
                    if (deserialize != null)
                    {
                        data = deserialize.OfType<Dictionary<string, object>>().ToArray();
                    }
                }
                else
                {
                    data = new Dictionary<string, object>[1];
                    data[0] = (Dictionary<string, object>)parse;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return data;
        }

        /// <summary>
        /// Follows the keys in order through nested dictionaries; for example, ("a","b") returns
        /// value["a"]["b"]. A missing key or a non-dictionary at any step returns null.
        /// </summary>
        public static object GetParamFromDictionary(object value, params string[] param)
        {
            if (!(value is Dictionary<string, object>))
            {
                return null;
            }

            var dict = (Dictionary<string, object>)value;
            if (param.Length > 1)
            {
                if (dict.ContainsKey(param[0]))
                {
                    return GetParamFromDictionary(dict[param[0]], param.Skip(1).ToArray());
                }

                return null;
            }

            if (dict.ContainsKey(param[0]))
            {
                return dict[param[0]];
            }

            return null;
        }
    }
}
