/*
 * Builds MVC select lists from sequences, in two forms. One form returns SelectList objects bound
 * by property names. The other returns lazily produced SelectListItem sequences driven by selector
 * functions, and all of those overloads end in the one that takes a per-item selected predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Web.Mvc
{
    public static class EnumerableExtensions
    {
        public static SelectList ToSelectList<T>(this IEnumerable<T> collection)
        {
            // Reads each item's Key and Value properties, which fits KeyValuePair items such as a
            // dictionary's entries.
            return new SelectList(collection, "Key", "Value");
        }

        public static SelectList ToSelectList<T>(this IEnumerable<T> collection, string selectedValue)
        {
            return new SelectList(collection, "Key", "Value", selectedValue);
        }

        public static SelectList ToSelectList<T>(this IEnumerable<T> collection, string dataValueField, string dataTextField)
        {
            return new SelectList(collection, dataValueField, dataTextField);
        }

        public static SelectList ToSelectList<T>(this IEnumerable<T> collection, string dataValueField, string dataTextField, string selectedValue)
        {
            return new SelectList(collection, dataValueField, dataTextField, selectedValue);
        }

        public static IEnumerable<SelectListItem> ToSelectList<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> valueSelector, Func<TItem, string> nameSelector)
        {
            return items.ToSelectList(valueSelector, nameSelector, x => false);
        }

        public static IEnumerable<SelectListItem> ToSelectList<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> valueSelector, Func<TItem, string> nameSelector, IEnumerable<TValue> selectedItems)
        {
            // A null selectedItems selects nothing. Otherwise an item is selected when its value
            // equals one in selectedItems; for example, ids 1, 2 and 3 with selectedItems {2} mark
            // only item 2.
            return items.ToSelectList(valueSelector, nameSelector, x => selectedItems != null && selectedItems.Contains(valueSelector(x)));
        }

        public static IEnumerable<SelectListItem> ToSelectList<TItem, TValue>(this IEnumerable<TItem> items, Func<TItem, TValue> valueSelector, Func<TItem, string> nameSelector, Func<TItem, bool> selectedValueSelector)
        {
            // This runs lazily through yield, so items and the selectors are evaluated again each
            // time the result is enumerated. The value must be non-null, because ToString is
            // called on it.
            foreach (var item in items)
            {
                var value = valueSelector(item);
                yield return new SelectListItem { Text = nameSelector(item), Value = value.ToString(), Selected = selectedValueSelector(item) };
            }
        }
    }
}
