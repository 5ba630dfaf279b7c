/*
 * Maps each filter operator to the field types it may be applied to, and answers which operators
 * suit a given type. The table is built on first access to FilterOperatorWithFieldTypeList and
 * then reused by the same instance. GetFilterOperatorListByFieldType scans it in insertion order,
 * so callers receive operators in the order they are added below.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
namespace System.Windows.Controls
{
    public sealed class FilterOperatorWithFieldTypes
    {
        private List<FilterOperatorWithFieldType> filterOperatorWithFieldTypeList;
        public List<FilterOperatorWithFieldType> FilterOperatorWithFieldTypeList
        {
            get
            {
                // The list is built only once per instance; later reads return the same list, so
                // changes made by callers through the public getter persist for later lookups.
                if (filterOperatorWithFieldTypeList == null)
                {
                    filterOperatorWithFieldTypeList = new List<FilterOperatorWithFieldType>();
                    filterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.Contains,
                        TypeList = new List<Type>() { typeof(string) }
                    });
                    // From here the entries are added through the property rather than the field;
                    // since the field was assigned just above, the getter skips this block and
                    // returns the same list, so no recursion occurs.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.EndsWith,
                        TypeList = new List<Type>() { typeof(string) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsContainedIn,
                        TypeList = new List<Type>() { typeof(string) }
                    });
                    // Equality and inequality are the only operators that include DateTime; the
                    // ordering comparisons below accept string, int, decimal and byte but not
                    // DateTime.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsEqualTo,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte), typeof(DateTime) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsGreaterThan,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsGreaterThanOrEqualTo,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsLessThan,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsLessThanOrEqualTo,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsNotEqualTo,
                        TypeList = new List<Type>() { typeof(string), typeof(int), typeof(decimal), typeof(byte), typeof(DateTime) }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.StartsWith,
                        TypeList = new List<Type>() { typeof(string) }
                    });
                }
                return filterOperatorWithFieldTypeList;
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers may modify it freely. Matching uses exact
        /// Type equality through Contains, so a type absent from every TypeList, such as long or
        /// int?, yields an empty list.
        /// </summary>
        public List<FilterOperator> GetFilterOperatorListByFieldType(Type type)
        {
            List<FilterOperator> filterOperatorList = new List<FilterOperator>();
            // Example: typeof(DateTime) matches only the IsEqualTo and IsNotEqualTo entries and
            // returns those two in that order, while typeof(string) matches all ten entries.
            foreach (FilterOperatorWithFieldType filterOperatorWithFieldType in FilterOperatorWithFieldTypeList.Where(r => r.TypeList.Contains(type)))
            {
                filterOperatorList.Add(filterOperatorWithFieldType.FilterOperator);
            }
            return filterOperatorList;
        }
    }
}
