/*
 * Static helpers that support a data grid's filter, sort and group editors over a
 * DomainDataSource. The Get...Copy extensions clear a caller's item list and refill it with copies
 * of the source's descriptors, each wrapped with the field list. The SetTo...Copy extensions clear
 * the source's descriptor collection and refill it from those items, again with copies, so the
 * edit lists and the source never share descriptor instances. GetListOfDomainEntityFields builds
 * the field list by reflecting over the view's current item. The remaining methods convert between
 * FilterOperator or ListSortDirection values and display text, using a localization collection
 * when one is given and the enum names otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls.Data
{
    //--------------------------------------------------------------------------
    // Class   : Utilities
    //
    // Summary : Класс Utilities
    //
    // Description :
    //
    //--------------------------------------------------------------------------
    public static class Utilities
    {
        #region Static Methods

        /// <summary>
        /// Splits a comma list after removing every space and drops empty pieces, so " a, b,,c "
        /// gives ["a","b","c"]. Spaces inside a name are removed as well, so "first name" becomes
        /// "firstname".
        /// </summary>
        public static List<string> ParseStringAsListOfString(string source)
        {
            return
                source
                    .Replace(" ", "")
                    .Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList();
        } // ParseStringAsListOfString

        /// <summary>
        /// Replaces the whole contents of DataGridFilterItems with one item per filter of the
        /// source, in the source's order. Each item holds a copy of its descriptor, so editing an
        /// item leaves the source unchanged until SetToDDSFilterDescriptorsCopy writes the list
        /// back. Each item also receives DomainEntityFieldList for its name and type lookups.
        /// </summary>
        public static void GetDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridFilterItem> DataGridFilterItems)
        {
            DataGridFilterItems.Clear();

            foreach (FilterDescriptor FilterDescriptor in dds.FilterDescriptors)
            {
                DataGridFilterItems.Add( new DataGridFilterItem(DomainEntityFieldList) { FilterDescriptor = Utilities.GetFilterDescriptorCopy(FilterDescriptor) });
            }
        } // GetDDSFilterDescriptorsCopy

        /// <summary>
        /// Clearing first leaves the source with exactly the items' filters, in list order, instead
        /// of appending them to the old ones. Copies are added so that later edits to an item do
        /// not reach the source.
        /// </summary>
        public static void SetToDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DataGridFilterItem> DataGridFilterItems)
        {
            dds.FilterDescriptors.Clear();
            foreach (DataGridFilterItem DataGridFilterItem in DataGridFilterItems)
            {
                dds.FilterDescriptors.Add(Utilities.GetFilterDescriptorCopy(DataGridFilterItem.FilterDescriptor));
            }
        } // SetToDDSFilterDescriptorsCopy

        /// <summary>
        /// Uses the same pattern as the filter pair: the caller's list is cleared and refilled with
        /// sort items that hold copies of the source's sort descriptors, in their existing order.
        /// </summary>
        public static void GetDDSSortDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridSortItem> DataGridSortItems)
        {
            DataGridSortItems.Clear();

            foreach (SortDescriptor SortDescriptor in dds.SortDescriptors)
            {
                DataGridSortItems.Add(new DataGridSortItem(DomainEntityFieldList) { SortDescriptor = Utilities.GetSortDescriptorCopy(SortDescriptor) });
            }
        } // GetDDSSortDescriptorsCopy

        /// <summary>
        /// Overwrites the source's sort descriptors with the items' descriptors, in list order,
        /// adding copies so the items and the source stay independent.
        /// </summary>
        public static void SetToDDSSortDescriptorsCopy(this DomainDataSource dds, List<DataGridSortItem> DataGridSortItems)
        {
            dds.SortDescriptors.Clear();
            foreach (DataGridSortItem DataGridSortItem in DataGridSortItems)
            {
                dds.SortDescriptors.Add(Utilities.GetSortDescriptorCopy(DataGridSortItem.SortDescriptor));
            }
        } // SetToDDSSortDescriptorsCopy

        /// <summary>
        /// Clears the caller's list and fills it with one group item per group descriptor of the
        /// source, each item holding a copy.
        /// </summary>
        public static void GetDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridGroupItem> DataGridGroupItems)
        {
            DataGridGroupItems.Clear();

            foreach (GroupDescriptor GroupDescriptor in dds.GroupDescriptors)
            {
                DataGridGroupItems.Add(new DataGridGroupItem(DomainEntityFieldList) { GroupDescriptor = Utilities.GetGroupDescriptorCopy(GroupDescriptor) });
            }
        } // GetDDSGroupDescriptorsCopy

        public static void SetToDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DataGridGroupItem> DataGridGroupItems)
        {
            dds.GroupDescriptors.Clear();
            foreach (DataGridGroupItem DataGridGroupItem in DataGridGroupItems)
            {
                dds.GroupDescriptors.Add(Utilities.GetGroupDescriptorCopy(DataGridGroupItem.GroupDescriptor));
            }
        } // SetToDDSGroupDescriptorsCopy

        /// <summary>
        /// Returns a new instance so that the source and an edit item each own a separate
        /// descriptor object.
        /// </summary>
        private static FilterDescriptor GetFilterDescriptorCopy(FilterDescriptor FilterDescriptor)
        {
            return new FilterDescriptor { PropertyPath = FilterDescriptor.PropertyPath, Operator = FilterDescriptor.Operator, Value = FilterDescriptor.Value };
        } // GetFilterDescriptorCopy

        /// <summary>
        /// Builds a new SortDescriptor for the same reason as the filter copy.
        /// </summary>
        private static SortDescriptor GetSortDescriptorCopy(SortDescriptor SortDescriptor)
        {
            return new SortDescriptor { PropertyPath = SortDescriptor.PropertyPath, Direction = SortDescriptor.Direction };
        } // GetSortDescriptorCopy

        /// <summary>
        /// Only PropertyPath is carried into the copy, and unlike the other two copy helpers this
        /// one is public.
        /// </summary>
        public static GroupDescriptor GetGroupDescriptorCopy(GroupDescriptor GroupDescriptor)
        {
            return new GroupDescriptor { PropertyPath = GroupDescriptor.PropertyPath };
        } // GetGroupDescriptorCopy

        // Меняет ItemsSource чтоб вызвать обновление отображения элементов в Datagrid'е на основе новой задаваемой коллекции 
        public static void DataGridRefreshItemsSource(this DataGrid dg, IEnumerable ItemsSource)
        {
            // A null grid is ignored and no error is raised.
            if (dg == null)
                return;

            // Setting null first makes the grid see a change even when the same collection
            // instance is passed again. Assigning an unchanged reference to a dependency property
            // raises no change notification, so the rows would not be rebuilt.
            dg.ItemsSource = null;
            dg.ItemsSource = ItemsSource;
        }

        /// <summary>
        /// Reflects over the public instance properties of the runtime type of the view's current
        /// item to build the fields a grid can filter, sort or group on. A field is returned only
        /// if it passes the Display attribute check, gets a non-empty display name and survives the
        /// include and exclude lists. A domainEntityFieldCollection entry whose PropertyPath
        /// matches a property name supplies the display name and path, and its PropertyType is
        /// overwritten as a side effect.
        /// </summary>
        public static List<DomainEntityField> GetListOfDomainEntityFields(DomainDataSource dds, 
                                                                          List<string> includeFieldList, List<string> excludeFieldList, 
                                                                          DomainEntityFieldCollection domainEntityFieldCollection)
        {
            List<DomainEntityField> resultList = new List<DomainEntityField>();

            IDictionary<string, BindingMode> MappingDictionary = new Dictionary<string, BindingMode>();

            // A missing source or an empty view returns an empty list rather than raising an
            // error.
            if (dds == null)
                return resultList;

            // An item is needed because its runtime type is what gets reflected. If no item is
            // current, the view is moved to its first item, which changes the view's currency as a
            // side effect.
            if (dds.DataView.CurrentItem == null)
            {
                if (!dds.DataView.IsEmpty)
                {
                    dds.DataView.MoveCurrentToFirst();
                }
                else
                    return resultList; 

                // The move can still leave no current item, and in that case there is nothing to
                // reflect over.
                if (dds.DataView.CurrentItem == null)
                    return resultList;
            }

            PropertyInfo[] propInfos = dds.DataView.CurrentItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);

            if (propInfos == null)
                return resultList;

            foreach (PropertyInfo propertyInfo in propInfos)
            { 
                // Indexers take index parameters and have no single property path, so they are
                // skipped.
                if (propertyInfo.GetIndexParameters().Length > 0)
                    continue;

                var attribute = (from attr in propertyInfo.GetCustomAttributes(typeof(DisplayAttribute), true).Cast<DisplayAttribute>()
                                 select attr).FirstOrDefault(); 

                bool toAdd = false;
                // A property is left out entirely only when its Display attribute sets
                // AutoGenerateField to false. If there is no attribute, or AutoGenerateField is
                // unset (null) or true, the property passes.
                if ( attribute != null && attribute.GetAutoGenerateField() == false)
                {
                }

                else
                {
                    if (propertyInfo.GetSetMethod() != null)
                    {
                        MappingDictionary.Add(propertyInfo.Name, BindingMode.TwoWay);
                    }
                    else
                    {
                        MappingDictionary.Add(propertyInfo.Name, BindingMode.OneWay);
                    }
                    toAdd = true;
                }

                string displayName = string.Empty, propertyPath = string.Empty;
                Type propertyType = null;

                DomainEntityField matchDomainEntityField = domainEntityFieldCollection.FirstOrDefault(r => r.PropertyPath == propertyInfo.Name);

                if (toAdd)
                {
                    if (attribute != null)
                    {
                        if (matchDomainEntityField == null)
                        {
                            // The display name comes from the attribute's Name, falling back to
                            // ShortName. If both are empty, the check below drops the property.
                            displayName = attribute.GetName();
                            if (string.IsNullOrEmpty(displayName))
                            {
                                displayName = attribute.GetShortName();
                            }
                            propertyPath = propertyInfo.Name;
                            propertyType = propertyInfo.PropertyType;
                        }
                        else
                        {
                            // Переписываем из поля из атрибута
                            displayName = matchDomainEntityField.DisplayName;
                            matchDomainEntityField.DisplayName = displayName;
                            matchDomainEntityField.PropertyType = propertyInfo.PropertyType;

                            // The path and type are taken from the collection entry, whose type
                            // was just set to the property's type.
                            propertyPath = matchDomainEntityField.PropertyPath;
                            propertyType = matchDomainEntityField.PropertyType;
                        }
                    }
                    else
                    {
                        if (matchDomainEntityField == null)
                        {
                            // Неописанное с использованием атрибута поле либо из коллекции
                            displayName = propertyInfo.Name;
                            propertyPath = propertyInfo.Name;
                            propertyType = propertyInfo.PropertyType;
                        }
                        else
                        {
                            // Even without an attribute, a collection entry's display name
                            // replaces the property name.
                            displayName = matchDomainEntityField.DisplayName;
                            matchDomainEntityField.DisplayName = displayName;
                            matchDomainEntityField.PropertyType = propertyInfo.PropertyType;

                            propertyPath = matchDomainEntityField.PropertyPath;
                            propertyType = matchDomainEntityField.PropertyType;
                        }
                    }

                    // A field with no display name, path or type is never returned. For example,
                    // an attribute with neither Name nor ShortName and no collection entry yields
                    // an empty name.
                    if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(propertyPath) && propertyType != null)
                    {
                        bool IsToAdd = false;

                        // When the include list is non-empty, a field must be in it and not
                        // excluded: include [A,B] with exclude [B] keeps only A. When the include
                        // list is empty, every field is kept unless it is excluded. Paths are
                        // compared exactly, including case.
                        if (includeFieldList.Count > 0 && includeFieldList.Contains(propertyPath) && !excludeFieldList.Contains(propertyPath))
                        {
                            IsToAdd = true;
                        }
                        else
                            if (includeFieldList.Count == 0 && (!excludeFieldList.Contains(propertyPath) || excludeFieldList.Count == 0))
                            {
                                IsToAdd = true;
                            }

                        if (IsToAdd)
                        {
                            resultList.Add(new DomainEntityField { PropertyPath = propertyPath, DisplayName = displayName, PropertyType = propertyType });
                        }
                    }
                }
            }
            return resultList;
        } // GetListOfDomainEntityFields
              
        /// <summary>
        /// When folc is given, even an empty one, only its texts are used, in the collection's
        /// order, and only for entries whose operator is in filterOperatorListByFieldType.
        /// Duplicate entries produce duplicate texts. Without folc, the enum member names are
        /// listed in declaration order and filtered the same way.
        /// </summary>
        public static IList<string> GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection folc, List<FilterOperator> filterOperatorListByFieldType)
        {
            IList<string> resultList = new List<string>();

            FieldInfo[] fieldInfoArray = typeof(FilterOperator).GetFields();
            // The literal fields of an enum type are its named members, which excludes the
            // instance field that holds the value.
            var fields = fieldInfoArray.Where(field => field.IsLiteral);
            bool doNotUseEnum = false;

            if (folc != null)
            {
                foreach (FilterOperatorLocalization fol in folc)
                {
                    if (filterOperatorListByFieldType.Contains(fol.Operator))
                    {
                        resultList.Add(fol.Localization);
                    }
                }
                doNotUseEnum = true;
            }

            if (!doNotUseEnum)
            {
                foreach (var field in fields)
                {
                    // Parsing the field name back gives the member value to test against the
                    // allowed list.
                    if ( filterOperatorListByFieldType.Contains( (FilterOperator) Enum.Parse(typeof(FilterOperator), field.Name, true)))
                    {
                        resultList.Add(field.Name);
                    }
                }
            }
            return resultList;
        } // GetListOfFilterOperatorNames

        /// <summary>
        /// Works like the operator names but without filtering: a given sdlc supplies all its texts
        /// in order, even if it is empty; otherwise the result is the member names Ascending and
        /// Descending.
        /// </summary>
        public static IList<string> GetListOfSortDirectionNames(SortDirectionLocalizationCollection sdlc)
        {
            IList<string> resultList = new List<string>();

            FieldInfo[] fieldInfoArray = typeof(ListSortDirection).GetFields();
            var fields = fieldInfoArray.Where(field => field.IsLiteral);

            bool doNotUseEnum = false;

            if (sdlc != null)
            {
                foreach (SortDirectionLocalization sdl in sdlc)
                {
                    resultList.Add(sdl.Localization);
                }
                doNotUseEnum = true;
            }

            if (!doNotUseEnum)
            {
                foreach (var field in fields)
                {
                    resultList.Add(field.Name);
                }
            }
            return resultList;
        } // GetListOfSortDirectionNames


        /// <summary>
        /// Converts display text back to an operator, the inverse of
        /// GetLocalizationByFilterOperator. In a non-empty list, the first entry whose text matches
        /// ignoring case wins, provided its operator is a named member. If no text matches,
        /// FirstOrDefault gives null and reading Operator throws; the catch absorbs this and the
        /// fallback runs. The fallback parses the text as a member name ignoring case, so
        /// "contains" gives Contains, and any other text makes Enum.Parse throw to the caller.
        /// </summary>
        public static FilterOperator GetFilterOperatorByLocalization(string localization, FilterOperatorLocalizationCollection localizationList)
        {
            FilterOperator resultFO = FilterOperator.Contains;
            bool IsDefaultUserDefined = false;

            if (localizationList != null && localizationList.Count > 0)
            {
                try
                {
                    var foList = from FilterOperatorLocalization fol in localizationList
                                 where fol.Localization.ToLower() == localization.ToLower()
                                 select fol;

                    FilterOperatorLocalization useFol = foList.FirstOrDefault();
                    if (Utilities.CheckIsFilterOperatorDefined(useFol.Operator))
                    {
                        resultFO = useFol.Operator;
                        IsDefaultUserDefined = true;
                    }
                }
                catch
                {
                }
            }

            if (!IsDefaultUserDefined)
            {
                resultFO = (FilterOperator)Enum.Parse(typeof(FilterOperator), localization, true);
            }

            return resultFO;
        } // GetFilterOperatorByLocalization

        /// <summary>
        /// Returns the text of the first entry for the operator. With a null list or no entry, the
        /// enum name is returned, e.g. "Contains", which GetFilterOperatorByLocalization parses
        /// back.
        /// </summary>
        public static string GetLocalizationByFilterOperator(FilterOperator filterOperator, FilterOperatorLocalizationCollection localizationList)
        {
            string resultLocalization = filterOperator.ToString();
            
            if (localizationList != null && localizationList.Any(r => r.Operator == filterOperator))
            {
                resultLocalization = localizationList
                                        .Where(r => r.Operator == filterOperator).FirstOrDefault()
                                        .Localization;
            }
            return resultLocalization;
        } // GetLocalizationByFilterOperator

        /// <summary>
        /// Mirrors GetFilterOperatorByLocalization for sort directions. The first case-insensitive
        /// text match with a defined direction wins; otherwise the text is parsed as Ascending or
        /// Descending ignoring case, and Enum.Parse throws for anything else.
        /// </summary>
        public static ListSortDirection GetSortDescriptorByLocalization(string localization, SortDirectionLocalizationCollection localizationList)
        {
            ListSortDirection resultSD = ListSortDirection.Ascending;
            bool IsDefaultUserDefined = false;

            if (localizationList != null && localizationList.Count > 0)
            {

                try
                {
                    var sdList = from SortDirectionLocalization sdl in localizationList
                                 where sdl.Localization.ToLower() == localization.ToLower()
                                 select sdl;

                    SortDirectionLocalization useSortDirectionLocalization = sdList.FirstOrDefault();
                    if (Utilities.CheckIsSortDirectionDefined(useSortDirectionLocalization.Direction))
                    {
                        resultSD = useSortDirectionLocalization.Direction;
                        IsDefaultUserDefined = true;
                    }
                }
                catch
                {
                }
            }

            if (!IsDefaultUserDefined)
            {
                resultSD = (ListSortDirection)Enum.Parse(typeof(ListSortDirection), localization, true);
            }

            return resultSD;
        } // GetSortDescriptorByLocalization

        /// <summary>
        /// Returns the text of the first entry for the direction; with no entry, Descending gives
        /// "Descending".
        /// </summary>
        public static string GetLocalizationBySortDirection(ListSortDirection sortDirection, SortDirectionLocalizationCollection localizationList)
        {
            string resultLocalization = sortDirection.ToString();

            if (localizationList != null && localizationList.Any(r => r.Direction == sortDirection))
            {
                resultLocalization = localizationList
                        .Where(r => r.Direction == sortDirection).FirstOrDefault()
                        .Localization;
            }

            return resultLocalization;
        } // GetLocalizationBySortDirection

        /// <summary>
        /// Returns true only for named members, so a value cast from an unnamed integer gives
        /// false.
        /// </summary>
        public static bool CheckIsFilterOperatorDefined(FilterOperator filterOperator)
        {
            bool resultValue = false;
            if (Enum.IsDefined(typeof(FilterOperator), filterOperator))
            {
                resultValue = true;
            }
            return resultValue;
        } // CheckIsFilterOperatorDefined

        /// <summary>
        /// Performs the same check for ListSortDirection, where only Ascending and Descending are
        /// named.
        /// </summary>
        public static bool CheckIsSortDirectionDefined(ListSortDirection sortDirection)
        {
            bool resultValue = false;
            if (Enum.IsDefined(typeof(ListSortDirection), sortDirection))
            {
                resultValue = true;
            }
            return resultValue;
        } // CheckIsSortDirectionDefined
        #endregion
    } // Utilities class
} // System.Windows.Controls.Data namespace
