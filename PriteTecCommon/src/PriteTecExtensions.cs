/*
 * Extension helpers: a culture-aware numeric check on strings, and a reflection dump of an
 * object's public properties for logging.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace PriteTec.Common
{
    public static class PriteTecExtensions
    {
        public static bool IsNumeric(this string str, NumberStyles style=NumberStyles.Number, CultureInfo culture=null)
        {
            if(culture==null)
            {
                culture = CultureInfo.InvariantCulture;
            }
            double num;
            // Parsing defaults to invariant culture, so "1,234.5" passes with NumberStyles.Number
            // while "1.234,5" fails.
            return (double.TryParse(str, style, culture, out num)) && !string.IsNullOrWhiteSpace(str);
        }

        public static string ToStringExt(this object obj)
        {
            StringBuilder sb = new StringBuilder();
            // Each public property is written as "Name : value , ", for example "X : 1 , Y : 2 ,
            // ". Indexers print a placeholder, and getters that throw leave the value blank.
            foreach (var propertyInfo in obj.GetType().GetProperties())
            {
                sb.Append(propertyInfo.Name);
                sb.Append(" : ");
                if (propertyInfo.GetIndexParameters().Length > 0)
                {
                    sb.Append("Indexed Property cannot be used");
                }else
                {
                    try
                    {
                        sb.Append(propertyInfo.GetValue(obj, null));
                    }
                    catch { }
                }
                sb.Append(" , ");
            }
            return sb.ToString();
        }
    }
}
