// Stands in for SharePoint 2010's web services: the CAML Where clause of Lists.asmx GetListItems.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SharePointServer
{
    /// <summary>
    /// Evaluates &lt;Where&gt; over a stored item: Eq on &lt;FieldRef Name/&gt; and &lt;Value
    /// Type/&gt;, combined with And/Or. Numbers, dates and booleans compare by value, text
    /// ignoring case.
    /// </summary>
    public static class CamlQuery
    {
        public static bool Matches(XElement where, XElement item)
        {
            if (where == null || !where.Elements().Any())
            {
                return true;
            }
            return Evaluate(where.Elements().First(), item);
        }

        private static bool Evaluate(XElement condition, XElement item)
        {
            var children = condition.Elements().ToList();
            // Only And, Or and Eq are evaluated here. SharePoint's CAML also takes Neq, Gt, Lt,
            // Contains, BeginsWith, IsNull and others, which raise a fault in this stub. And and
            // Or accept any number of children here, where CAML requires exactly two; with none,
            // And gives true and Or gives false.
            switch (condition.Name.LocalName)
            {
                case "And":
                    return children.All(c => Evaluate(c, item));
                case "Or":
                    return children.Any(c => Evaluate(c, item));
                case "Eq":
                    var fieldRef = children.FirstOrDefault(c => c.Name.LocalName == "FieldRef");
                    var value = children.FirstOrDefault(c => c.Name.LocalName == "Value");
                    if (fieldRef == null || value == null)
                    {
                        throw new SoapFaultException("Eq needs a FieldRef and a Value.");
                    }
                    var stored = SharePointList.GetField(item, (string)fieldRef.Attribute("Name"));
                    return stored != null && AreEqual(stored, value.Value, (string)value.Attribute("Type"));
                default:
                    throw new SoapFaultException("The CAML element " + condition.Name.LocalName + " is not supported.");
            }
        }

        private static bool AreEqual(string stored, string value, string type)
        {
            switch ((type ?? "Text").ToLowerInvariant())
            {
                case "counter":
                case "integer":
                case "number":
                case "currency":
                    double left, right;
                    return double.TryParse(stored, NumberStyles.Float, CultureInfo.InvariantCulture, out left) &&
                           double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out right) &&
                           left == right;
                case "datetime":
                    DateTime leftDate, rightDate;
                    return DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.None, out leftDate) &&
                           DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out rightDate) &&
                           leftDate == rightDate;
                case "boolean":
                    return IsTrue(stored) == IsTrue(value);
                default:
                    return string.Equals(stored.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        private static bool IsTrue(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
