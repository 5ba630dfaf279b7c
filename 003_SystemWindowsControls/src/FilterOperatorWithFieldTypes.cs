/*
 * Builds, on first use, a fixed table pairing each FilterOperator with the field types it may
 * apply to, then answers which operators suit a given type. GetFilterOperatorListByFieldType reads
 * the table through the lazy property, so the table is always built before it is searched, and
 * results keep the table's insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client;
namespace System.Windows.Controls
{
    public sealed class FilterOperatorWithFieldTypes
    {
        /// <summary>
        /// Lazily creates the table once per instance; later reads return the same list object, so
        /// any change a caller makes to it persists for that instance.
        /// </summary>
        public List<FilterOperatorWithFieldType> FilterOperatorWithFieldTypeList
        {
            get
            {
                if (filterOperatorWithFieldTypeList == null)
                {
                    filterOperatorWithFieldTypeList = new List<FilterOperatorWithFieldType>();

                    // The string-only operators contains, does-not-contain and starts-with come
                    // first; ends-with is added last, after the comparison operators.
                    filterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsContainsTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string)
                            }
                    });

                    // Going through the property here rather than the field does not re-enter
                    // initialization, because the field is already assigned above, so the null
                    // check fails and the getter just returns the list being filled.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsDoesNotContainsTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string)
                            }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsStartWithTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string)
                            }
                    });
                    // Equality and inequality are the only entries that list bool and DateTime, so
                    // those two types get exactly these two operators.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsEqualTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(bool),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte),
                                typeof(DateTime)
                            }
                    });
                    // The ordering operators cover string and the numeric types int, decimal and
                    // byte, but not bool or DateTime.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsGreaterThanTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte)
                            }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsGreaterThanOrEqualTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte)
                            }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsLessThanTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte)
                            }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsLessThanOrEqualTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte)
                            }
                    });
                    // IsNotEqualTo accepts the same six types as IsEqualTo.
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsNotEqualTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string),
                                typeof(bool),
                                typeof(int),
                                typeof(decimal),
                                typeof(byte),
                                typeof(DateTime)
                            }
                    });
                    FilterOperatorWithFieldTypeList.Add(new FilterOperatorWithFieldType()
                    {
                        FilterOperator = FilterOperator.IsEndWithTo,
                        TypeList = new List<Type>() 
                            { 
                                typeof(string)
                            }
                    });
                }
                return filterOperatorWithFieldTypeList;
            }
        }

        /// <summary>
        /// Backing store for the table; stays null until the public property is first read.
        /// </summary>
        private List<FilterOperatorWithFieldType> filterOperatorWithFieldTypeList { get; set; }

        /// <summary>
        /// Returns a new list on each call. Example: typeof(int) yields IsEqualTo, IsGreaterThanTo,
        /// IsGreaterThanOrEqualTo, IsLessThanTo, IsLessThanOrEqualTo and IsNotEqualTo in table
        /// order, while typeof(string) yields all ten operators.
        /// </summary>
        public List<FilterOperator> GetFilterOperatorListByFieldType(Type type)
        {
            List<FilterOperator> FilterOperatorList = new List<FilterOperator>();
            // Matching is exact Type equality through List.Contains, so typeof(int?),
            // typeof(double) or a null type match no entry.
            foreach (FilterOperatorWithFieldType r in FilterOperatorWithFieldTypeList.Where(r => r.TypeList.Contains(type)))
            {
                FilterOperatorList.Add(r.FilterOperator);
            }
            // An empty list, not null, comes back when no entry lists the type.
            return FilterOperatorList;
        }
    }
}
