/*
 * Moves filter, sort and group settings between a DomainDataSource and lists of DataGrid wrapper
 * items, compares the two sides, and builds the list of entity fields a grid can offer. The
 * Get*Copy methods read descriptors out of the data source into wrapper items. The Set*Copy
 * methods write them back. Both directions pass through a per-kind copy helper, so the data source
 * and the wrappers never share descriptor instances. GetListOfDomainEntityFields reflects over the
 * entity type returned by the context's query method, expands related entities one level, and
 * filters the resulting paths against lowercase include and exclude lists like those
 * ParseStringAsListOfString yields. The localization helpers translate between FilterOperator or
 * ListSortDirection values and display strings, and fall back to enum names when no collection
 * applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Controls;
using System.Windows.Data;

namespace System.Windows.Controls.Data
{
    public static class Utilities
    {
        #region Methods
        /// <summary>
        /// Splits a comma-separated list into lowercase tokens. Null, empty or whitespace input
        /// gives an empty list rather than null. Example: " Name, Customer.* ,,Id" gives ["name",
        /// "customer.*", "id"].
        /// </summary>
        public static List<string> ParseStringAsListOfString(string source)
        {
            List<string> resultList;
            if (string.IsNullOrWhiteSpace(source))
                resultList = new List<string>();
            else
            {
                // Spaces are stripped before splitting, so "a, b" and "a,b" give the same tokens.
                // RemoveEmptyEntries drops the pieces left by doubled or trailing commas. Only the
                // space character is removed; tabs or other whitespace stay inside a token.
                var listString = source.Replace(" ", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Lowercasing here lines up with IsEntityFieldCanAdded, which lowercases the
                // property path before its exact Contains lookups.
                resultList = listString.Select(r => r.ToLower()).ToList();
            }
            return resultList;
        }

        #region Filters
        /// <summary>
        /// Проверка наличия указаной фильтра в DomainlDataSource
        /// </summary>
        public static bool DDSFilterDescriptorsEqual(this DomainDataSource dds, List<DataGridFilterItem> dataGridFilterItems)
        {
            // The counts must match and every item must have a matching descriptor in the data
            // source. Differences in order are not detected.
            if (dds == null)
                return false;

            // A null list is only caught here when the data source has descriptors. A null list
            // with an empty data source reaches the Count check and throws.
            if ((dataGridFilterItems == null || dataGridFilterItems.Count == 0)
                && dds.FilterDescriptors.Count > 0)
                return false;

            // After the counts match, each wrapper item is searched for anywhere in the data
            // source, not by position. One descriptor can satisfy several items: items [A, A]
            // against descriptors [A, B] return true.
            if (dataGridFilterItems.Count != dds.FilterDescriptors.Count)
                return false;

            foreach (DataGridFilterItem f in dataGridFilterItems)
            {
                var filterFinded = false;
                foreach (var ff in dds.FilterDescriptors)
                {
                    // Descriptor values are compared through their string form (see ObjectsEqual),
                    // so an int 5 and a string "5" count as the same filter value.
                    if (FilterDescriptorsEqual(f.FilterDescriptor, ff))
                    {
                        filterFinded = true;
                        break;
                    }
                }

                if (!filterFinded)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Получить копию коллекции фильтров из DomainDataSource
        /// </summary>
        public static void GetDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList,  List<DataGridFilterItem> DataGridFilterItems)
        {
            // Returns before clearing, so a null data source leaves the caller's list as it was.
            if (dds == null)
                return;

            // The caller's list instance is cleared and refilled rather than replaced, so anything
            // already holding a reference to it sees the new contents.
            DataGridFilterItems.Clear();

            foreach (var FilterDescriptor in dds.FilterDescriptors)
            {
                // Each wrapper gets the shared field list and a fresh descriptor copy. Editing the
                // wrapper therefore does not touch the data source until
                // SetToDDSFilterDescriptorsCopy writes it back.
                DataGridFilterItems.Add(new DataGridFilterItem(DomainEntityFieldList) 
                { 
                    FilterDescriptor = GetFilterDescriptorCopy(FilterDescriptor) 
                });
            }
        }

        /// <summary>
        /// Установить значения DataGridFilterItems в FilterDescriptors DomainDataSource
        /// </summary>
        public static void SetToDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DataGridFilterItem> DataGridFilterItems)
        {
            if (dds == null)
                return;

            // Replace semantics: the existing descriptors are removed first, so the data source
            // ends up holding exactly the wrapper list's descriptors, in the wrapper list's order.
            dds.FilterDescriptors.Clear();

            foreach (var DataGridFilterItem in DataGridFilterItems)
            {
                // A copy is added rather than the wrapper's own descriptor, so later edits in the
                // wrapper do not reach the data source directly.
                dds.FilterDescriptors.Add(GetFilterDescriptorCopy(DataGridFilterItem.FilterDescriptor));
            }
        }
        /// <summary>
        /// Получить копию фильтра
        /// </summary>
        static FilterDescriptor GetFilterDescriptorCopy(FilterDescriptor FilterDescriptor)
        {
            // Only these five properties carry over to the new descriptor; other state on the
            // source descriptor is not reproduced.
            return new FilterDescriptor()
            {
                PropertyPath = FilterDescriptor.PropertyPath,
                Operator = FilterDescriptor.Operator,
                Value = FilterDescriptor.Value,
                IgnoredValue = FilterDescriptor.IgnoredValue,
                IsCaseSensitive = FilterDescriptor.IsCaseSensitive
            };
        }
        /// <summary>
        /// Равны ли значения двух объектов
        /// </summary>
        static bool ObjectsEqual(object o1, object o2)
        {
            // Two nulls are equal and a null never equals a non-null. Otherwise values match when
            // their ToString output is identical, so 5 and "5" are equal, regardless of type.
            if ((o1 == null && o2 == null) || (o1 != null && o2 != null && o1.ToString().Equals(o2.ToString())))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Эквивалентны ли два фильтра
        /// </summary>
        static bool FilterDescriptorsEqual(FilterDescriptor descr1, FilterDescriptor descr2)
        {
            // The null cases are settled first, so the property reads below run only when both
            // descriptors exist. PropertyPath uses string.Equals, which is ordinal and
            // case-sensitive: "Name" and "name" differ here.
            if (descr1 == null && descr2 == null)
                return true;
            else if ((descr1 == null && descr2 != null) || (descr1 != null && descr2 == null))
                return false;
            else
                return descr1.PropertyPath.Equals(descr2.PropertyPath)
                        && descr1.Operator == descr2.Operator
                        && ObjectsEqual(descr1.Value, descr2.Value)
                        && ObjectsEqual(descr1.IgnoredValue, descr2.IgnoredValue)
                        && descr1.IsCaseSensitive == descr2.IsCaseSensitive;
        }
        #endregion

        #region Sort
        /// <summary>
        /// Проверка наличия указаной сортировки в DomainlDataSource
        /// </summary>
        public static bool DDSSortDescriptorsEqual(this DomainDataSource dds, List<DataGridSortItem> dataGridSortItems)
        {
            // Same entry checks as the filter comparison, but the items are then matched by
            // position.
            if (dds == null)
                return false;

            if ((dataGridSortItems == null || dataGridSortItems.Count == 0)
                && dds.SortDescriptors.Count > 0)
                return false;

            if (dataGridSortItems.Count != dds.SortDescriptors.Count)
                return false;

            // Position-by-position comparison means the same sorts in a different order count as
            // different: [Name asc, Id desc] against [Id desc, Name asc] returns false.
            for (int i = 0; i < dataGridSortItems.Count; i++)
            {
                var s = dataGridSortItems[i];
                if (!SortDescriptorsEqual(s.SortDescriptor, dds.SortDescriptors[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Получить копию коллекции сортировок из DomainDataSource
        /// </summary>
        public static void GetDDSSortDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridSortItem> DataGridSortItems)
        {
            if (dds == null)
                return;

            // The caller's list is reused. Each entry is rebuilt below from a copy of the data
            // source's descriptor, in the data source's order.
            DataGridSortItems.Clear();

            foreach (var SortDescriptor in dds.SortDescriptors)
            {
                DataGridSortItems.Add(new DataGridSortItem(DomainEntityFieldList)
                {
                    SortDescriptor = GetSortDescriptorCopy(SortDescriptor)
                });
            }
        }

        /// <summary>
        /// Установить значения DataGridSortItems в SortDescriptors DomainDataSource
        /// </summary>
        public static void SetToDDSSortDescriptorsCopy(this DomainDataSource dds, List<DataGridSortItem> DataGridSortItems)
        {
            if (dds == null)
                return;

            // Existing sort descriptors are removed first, so the order of DataGridSortItems
            // becomes the sort precedence in the data source.
            dds.SortDescriptors.Clear();

            foreach (var DataGridSortItem in DataGridSortItems)
            {
                dds.SortDescriptors.Add(GetSortDescriptorCopy(DataGridSortItem.SortDescriptor));
            }
        }
        /// <summary>
        /// Получить копию сортировка
        /// </summary>
        static SortDescriptor GetSortDescriptorCopy(SortDescriptor SortDescriptor)
        {
            // Only the path and the direction are copied.
            return new SortDescriptor()
            {
                PropertyPath = SortDescriptor.PropertyPath,
                Direction = SortDescriptor.Direction
            };
        }
        /// <summary>
        /// Эквивалентны ли две сортировки
        /// </summary>
        static bool SortDescriptorsEqual(SortDescriptor descr1, SortDescriptor descr2)
        {
            // Paths are compared ordinally and case-sensitively, and directions must be equal.
            if (descr1 == null && descr2 == null)
                return true;
            else if ((descr1 == null && descr2 != null) || (descr1 != null && descr2 == null))
                return false;
            else
                return descr1.PropertyPath.Equals(descr2.PropertyPath)
                        && descr1.Direction == descr2.Direction;
        }
        #endregion

        #region Group
        /// <summary>
        /// Проверка наличия указаной группировки в DomainlDataSource
        /// </summary>
        public static bool DDSGroupDescriptorsEqual(this DomainDataSource dds, List<DataGridGroupItem> dataGridGroupItems)
        {
            // Same checks as the sort comparison. Groups are also compared by position, so the
            // same groupings in a different order do not match.
            if (dds == null)
                return false;

            if ((dataGridGroupItems == null || dataGridGroupItems.Count == 0)
                && dds.GroupDescriptors.Count > 0)
                return false;

            if (dataGridGroupItems.Count != dds.GroupDescriptors.Count)
                return false;

            for (int i = 0; i < dataGridGroupItems.Count; i++)
            {
                var s = dataGridGroupItems[i];
                if (!GroupDescriptorsEqual(s.GroupDescriptor, dds.GroupDescriptors[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Получить копию коллекции группировок из DomainDataSource
        /// </summary>
        public static void GetDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridGroupItem> DataGridGroupItems)
        {
            if (dds == null)
                return;

            // The caller's list is cleared and refilled with copies in the data source's order.
            DataGridGroupItems.Clear();

            foreach (var GroupDescriptor in dds.GroupDescriptors)
            {
                DataGridGroupItems.Add(new DataGridGroupItem(DomainEntityFieldList)
                {
                    GroupDescriptor = GetGroupDescriptorCopy(GroupDescriptor)
                });
            }
        }

        /// <summary>
        /// Установить значения DataGridGroupItems в GroupDescriptors DomainDataSource
        /// </summary>
        public static void SetToDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DataGridGroupItem> DataGridGroupItems)
        {
            if (dds == null)
                return;

            // Replace semantics: after this call the data source's groupings are exactly the
            // wrapper items' descriptors, in list order.
            dds.GroupDescriptors.Clear();

            foreach (var DataGridGroupItem in DataGridGroupItems)
            {
                dds.GroupDescriptors.Add(GetGroupDescriptorCopy(DataGridGroupItem.GroupDescriptor));
            }
        }
        /// <summary>
        /// Получить копию группировки
        /// </summary>
        public static GroupDescriptor GetGroupDescriptorCopy(GroupDescriptor GroupDescriptor)
        {
            // Only PropertyPath is carried over. This copy helper is public, unlike the filter and
            // sort helpers.
            return new GroupDescriptor()
            {
                PropertyPath = GroupDescriptor.PropertyPath
            };
        }
        /// <summary>
        /// Эквивалентны ли две группировки
        /// </summary>
        static bool GroupDescriptorsEqual(GroupDescriptor descr1, GroupDescriptor descr2)
        {
            // Two groupings match only when both are null, or when both exist and their paths are
            // ordinally equal.
            if (descr1 == null && descr2 == null)
                return true;
            else if ((descr1 == null && descr2 != null) || (descr1 != null && descr2 == null))
                return false;
            else
                return descr1.PropertyPath.Equals(descr2.PropertyPath);
        }
        #endregion

        /// <summary>
        /// Обновить источник данных в DataGrid
        /// </summary>
        public static void DataGridRefreshItemsSource(this DataGrid dg, IEnumerable ItemsSource)
        {
            if (dg == null)
                return;

            // Assigning null first makes the second assignment a real property change even when
            // the same collection instance is passed again, so the grid rebinds.
            dg.ItemsSource = null;
            dg.ItemsSource = ItemsSource;
            // A first row is selected only when the grid has no selection after rebinding and the
            // source yields at least one item. An existing selection is left alone.
            if (ItemsSource != null && dg.SelectedIndex == -1)
            {
                var enumerableIsEmpty = true;
                // Reading only the first element tests a non-generic IEnumerable for emptiness
                // without enumerating all of it.
                foreach (var i in ItemsSource) { enumerableIsEmpty = false; break; }

                if (!enumerableIsEmpty)
                    dg.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Возвращает список полей объекта с выбранныи типом БД, включающии связанные поля
        /// если IncludeFieldList - пуст, то поля участвующие в запросе не проверяются на включение (IncludeFieldList)
        /// если ExcludeFieldList - пуст, то поля участвующие в запросе не проверяются на исключение (ExcludeFieldList)
        /// </summary>
        public static List<DomainEntityField> GetListOfDomainEntityFields(DomainDataSource dds, List<string> includeFieldList, List<string> excludeFieldList, DomainEntityFieldCollection domainEntityFieldCollection)
        {
            // Every early exit returns this empty list, so callers get an empty list, not null,
            // for an unusable data source.
            var resultList = new List<DomainEntityField>();

            var bindingModes = new Dictionary<string, BindingMode>();

            if (Debugger.IsAttached)
            {
                Debug.WriteLine(string.Format("IncludeFieldList: {0}", string.Join(",", includeFieldList)));
                Debug.WriteLine(string.Format("ExcludeFieldList: {0}", string.Join(",", excludeFieldList)));
            }
            #region verify parameters
            // Without a query name there is no query method to reflect over, so the entity type
            // cannot be found.
            if (dds == null || string.IsNullOrWhiteSpace(dds.QueryName))
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine("DomainDataSource is Null or QueryName is empty, next work of 'GetListOfDomainEntityFields' method can't be done, exiting.");
                }
                return resultList;
            }
            #endregion
            // Throws when the context has no method with the derived query name, or when that
            // method's return type is not an EntityQuery.
            var entityType = GetEntityTypeFromDomainContextByQueryName(dds.DomainContext, dds.QueryName);
            var properties = GetEntityProperties(entityType);
            if (properties == null)
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine("EntityType is not have properties.");
                }
                return resultList;
            }

            if (Debugger.IsAttached)
            {
                Debug.WriteLine(string.Format("Entity: '{0}'", entityType.Name));
            }
            foreach (var propertyInfo in properties)
            {
                #region IndexParameters
                // Indexed properties are skipped because they cannot be bound by a plain property
                // path.
                if (propertyInfo.GetIndexParameters().Length > 0)
                    continue;
                #endregion
                #region PropertyDisplayAttribute
                // Also records a binding mode for the property in bindingModes, keyed
                // "EntityName.PropertyName".
                var displayAttribute = GetPropertyDisplayAttribute(entityType.Name, propertyInfo, bindingModes);
                #endregion
                #region information
                var displayName = string.Empty;
                var propertyPath = string.Empty;
                Type propertyType = null;
                #endregion
                #region domainEntityField
                // The caller's configured field is matched case-insensitively by property name.
                // When a match is found, its DisplayName and PropertyPath take precedence in
                // GetEntityFieldInfo.
                var domainEntityField = domainEntityFieldCollection.FirstOrDefault(r => r.PropertyPath.ToLower() == propertyInfo.Name.ToLower());
                #endregion
                // A property whose type derives directly from Entity is expanded into its own
                // qualifying properties instead of being listed itself. A type two levels below
                // Entity reaches neither this branch nor the property list.
                if(propertyInfo.PropertyType.BaseType == typeof(Entity))
                {
                    #region related entity
                    var relatedEntityName = propertyInfo.Name;
                    var relatedEntityTypeName = propertyInfo.PropertyType.Name;
                    if (string.IsNullOrWhiteSpace(relatedEntityTypeName))
                    {
                        if (Debugger.IsAttached)
                        {
                            Debug.WriteLine(string.Format("Cant get RelatedEntity TypeName of Entity '{0}'", propertyInfo.Name));
                        }
                        continue;
                    }
                    if (Debugger.IsAttached)
                    {
                        Debug.WriteLine(string.Format("RelatedEntity: Name='{0}', TypeName='{1}'", relatedEntityName, relatedEntityTypeName));
                    }
                    // The related entity's properties go through the same filter as the parent's.
                    // Properties that are themselves entities appear as single "Parent.Child"
                    // paths and are not expanded further.
                    var relatedEntityProperties = GetEntityProperties(propertyInfo.PropertyType);
                    foreach (var relatedPropertyInfo in relatedEntityProperties)
                    {
                        #region related domainEntityField
                        // Example: parent property Customer and related property Name give the
                        // path "Customer.Name".
                        var relatedPropertyPath = string.Format("{0}.{1}", relatedEntityName, relatedPropertyInfo.Name);
                        // Configured fields for related properties are matched on the full dotted
                        // path, case-insensitively.
                        var relatedDomainEntityField = domainEntityFieldCollection.FirstOrDefault(r => r.PropertyPath.ToLower() == relatedPropertyPath.ToLower());
                        #endregion
                        #region related propertyDisplayAttribute
                        var relatedDisplayAttribute = GetPropertyDisplayAttribute(relatedEntityTypeName, relatedPropertyInfo, bindingModes);
                        #endregion
                        #region elated information
                        GetEntityFieldInfo(relatedPropertyInfo, relatedDomainEntityField, relatedDisplayAttribute, out displayName, out propertyPath, out propertyType);
                        #endregion
                        var relatedDebugText = string.Format("RelatedEntityField: displayName='{0}', propertyPath='{1}', propertyType='{2}'", displayName, relatedPropertyPath, propertyType.Name);

                        // When neither an override nor a display attribute supplied a distinct
                        // name, the bare name is replaced by the dotted path. A related "Name"
                        // then shows as "Customer.Name" and does not collide with the parent's own
                        // "Name".
                        if (displayName == relatedPropertyInfo.Name)
                        {
                            displayName = relatedPropertyPath;
                        }
                        // The filter receives the dotted path, so an include or exclude entry such
                        // as "customer.*" covers every related field of Customer.
                        if (IsEntityFieldCanAdded(relatedPropertyPath, includeFieldList, excludeFieldList))
                        {
                            relatedDebugText += " IsAdded";
                            // The result entry is built from the dotted path and the resolved
                            // display name and type.
                            resultList.Add(new DomainEntityField { PropertyPath = relatedPropertyPath, DisplayName = displayName, PropertyType = propertyType });
                        }
                        else
                        {
                            relatedDebugText += " Is in ExcludeFieldList";
                        }
                        if (Debugger.IsAttached)
                        {
                            Debug.WriteLine(relatedDebugText);
                        }
                    }
                    #endregion
                }
                else
                {
                    #region elated information
                    // For a plain property, the path and display name come from the configured
                    // field when one matched. Otherwise they come from the display attribute or
                    // the property name.
                    GetEntityFieldInfo(propertyInfo, domainEntityField, displayAttribute, out displayName, out propertyPath, out propertyType);
                    #endregion
                    var debugText = string.Format("EntityField: displayName='{0}', propertyPath='{1}', propertyType='{2}'", displayName, propertyPath, propertyType.Name);
                    // The path tested here is the one resolved above, so a configured field's
                    // PropertyPath is what the include and exclude lists are matched against.
                    if (IsEntityFieldCanAdded(propertyPath, includeFieldList, excludeFieldList))
                    {
                        debugText += " IsAdded";
                        resultList.Add(new DomainEntityField { PropertyPath = propertyPath, DisplayName = displayName, PropertyType = propertyType });
                    }
                    else
                    {
                        debugText += " Is in ExcludeFieldList";
                    }
                    if (Debugger.IsAttached)
                    {
                        Debug.WriteLine(debugText);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Lists the operator names to show for a field type, keeping only operators in
        /// filterOperatorListByFieldType. A non-null collection decides the whole result: its
        /// Localization strings, in collection order, with no fallback to enum names even when
        /// nothing matches. An empty collection therefore gives an empty list. Only a null
        /// collection leads to FilterOperator constant names in declaration order.
        /// </summary>
        public static IList<string> GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection folc, List<FilterOperator> filterOperatorListByFieldType)
        {
            IList<string> resultList = new List<string>();

            // IsLiteral keeps the enum's named constants and drops the instance field that enum
            // types also expose through GetFields.
            var fieldInfoList = typeof(FilterOperator).GetFields().Where(field => field.IsLiteral);
            var folcIsNotNullAndWasExecute = false;
            if (folc != null)
            {
                foreach (var r in folc)
                {
                    if (filterOperatorListByFieldType.Contains(r.Operator))
                    {
                        resultList.Add(r.Localization);
                    }
                }
                folcIsNotNullAndWasExecute = true;
            }
            if (!folcIsNotNullAndWasExecute)
            {
                foreach (var fi in fieldInfoList)
                {
                    // Parsing the constant's own name yields its value, which can then be tested
                    // against the allowed list.
                    if(filterOperatorListByFieldType.Contains((FilterOperator)Enum.Parse(typeof(FilterOperator), fi.Name, true)))
                    {
                        resultList.Add(fi.Name);
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// A non-null collection supplies every Localization string with no filtering. A null
        /// collection yields the ListSortDirection constant names, Ascending and Descending.
        /// </summary>
        public static IList<string> GetListOfSortDirectionNames(SortDirectionLocalizationCollection sdlc)
        {
            IList<string> resultList = new List<string>();

            var fieldInfoList = typeof(System.ComponentModel.ListSortDirection).GetFields().Where(field => field.IsLiteral);
            var sdlcIsNotNullAndWasExecute = false;
            if (sdlc != null)
            {
                foreach (var r in sdlc)
                {
                    resultList.Add(r.Localization);
                }
                sdlcIsNotNullAndWasExecute = true;
            }
            if (!sdlcIsNotNullAndWasExecute)
            {
                foreach (var fi in fieldInfoList)
                {
                    resultList.Add(fi.Name);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Maps display text back to an operator. The localization is looked up case-insensitively.
        /// Any exception in that lookup, including a null entry when nothing matches, is swallowed,
        /// and the text is then parsed as an enum name. Example: "contains" with no localization
        /// match parses to FilterOperator.Contains. Text that is neither a localization nor an enum
        /// name makes Enum.Parse throw to the caller.
        /// </summary>
        public static FilterOperator GetFilterOperatorByLocalization(string localization, FilterOperatorLocalizationCollection localizationList)
        {
            // This starting value is never returned as-is: either a localization match or
            // Enum.Parse replaces it, or Parse throws.
            var result = FilterOperator.Contains;
            var operatorIsDetermined = false;
            if (localizationList != null && localizationList.Count > 0)
            {
                try
                {
                    var filterOperatorLocalization = localizationList.Where(r => r.Localization.ToLower() == localization.ToLower()).FirstOrDefault();
                    // An entry whose Operator holds a value outside the enum's named constants is
                    // ignored, and the text falls through to enum parsing.
                    if (CheckIsFilterOperatorDefined(filterOperatorLocalization.Operator))
                    {
                        result = filterOperatorLocalization.Operator;
                        operatorIsDetermined = true;
                    }
                }
                catch
                { }
            }
            if (!operatorIsDetermined)
            {
                result = (FilterOperator)Enum.Parse(typeof(FilterOperator), localization, true);
            }
            return result;
        }

        /// <summary>
        /// Falls back to the enum name when the collection is null or has no entry for the
        /// operator. With duplicate entries, the first one in collection order wins.
        /// </summary>
        public static string GetLocalizationByFilterOperator(FilterOperator filterOperator, FilterOperatorLocalizationCollection localizationList)
        {
            var result = filterOperator.ToString();
            if (localizationList != null && localizationList.Any(r => r.Operator == filterOperator))
                result = localizationList.Where(r => r.Operator == filterOperator).FirstOrDefault().Localization;

            return result;
        }

        /// <summary>
        /// Same lookup as for filter operators. Localization is matched case-insensitively,
        /// failures fall through to Enum.Parse, and Parse throws for text that matches nothing.
        /// </summary>
        public static ListSortDirection GetSortDescriptorByLocalization(string localization, SortDirectionLocalizationCollection localizationList)
        {
            var result = ListSortDirection.Ascending;
            var directionIsDetermined = false;
            if (localizationList != null && localizationList.Count > 0)
            {
                try
                {
                    var sortDirectionLocalization = localizationList.Where(r => r.Localization.ToLower() == localization.ToLower()).FirstOrDefault();
                    // Only a direction that is a named ListSortDirection value is accepted from
                    // the collection.
                    if (CheckIsSortDirectionDefined(sortDirectionLocalization.Direction))
                    {
                        result = sortDirectionLocalization.Direction;
                        directionIsDetermined = true;
                    }
                }
                catch
                { }
            }
            if (!directionIsDetermined)
            {
                result = (ListSortDirection)Enum.Parse(typeof(ListSortDirection), localization, true);
            }
            return result;
        }

        /// <summary>
        /// Returns the first matching Localization, or the enum name (for example "Descending")
        /// when no entry covers the direction.
        /// </summary>
        public static string GetLocalizationBySortDirection(ListSortDirection sortDirection, SortDirectionLocalizationCollection localizationList)
        {
            var result = sortDirection.ToString();
            if (localizationList != null && localizationList.Any(r => r.Direction == sortDirection))
                result = localizationList.Where(r => r.Direction == sortDirection).FirstOrDefault().Localization;

            return result;
        }

        /// <summary>
        /// Enum.IsDefined is true only for named constants. An integer cast to FilterOperator that
        /// has no name returns false.
        /// </summary>
        public static bool CheckIsFilterOperatorDefined(FilterOperator filterOperator)
        {
            var result = false;
            if (Enum.IsDefined(typeof(FilterOperator), filterOperator))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// True only for Ascending or Descending; any other integer cast to ListSortDirection
        /// returns false.
        /// </summary>
        public static bool CheckIsSortDirectionDefined(ListSortDirection sortDirection)
        {
            var result = false;
            if (Enum.IsDefined(typeof(ListSortDirection), sortDirection))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Decides in this order: both lists empty gives true; a blank path gives false; a hit in
        /// include gives true; an empty exclude list gives false; a hit in exclude gives false;
        /// anything else gives true. Example: include ["customer.*"] with exclude [] passes
        /// "Customer.Name" but rejects "Id". Include [] with exclude ["id"] rejects "Id" and passes
        /// "Name".
        /// </summary>
        public static bool IsEntityFieldCanAdded(string propertyPath, List<string> includeFieldList, List<string> excludeFieldList)
        {
            if ((includeFieldList == null || includeFieldList.Count == 0)
                && (excludeFieldList == null || excludeFieldList.Count == 0))
                return true;

            string propertyPathWithReplaceToAsterisk;

            // Entries are compared with exact Contains, so the lists must already be lowercase for
            // matches to succeed.
            propertyPath = propertyPath.ToLower();
            if (string.IsNullOrWhiteSpace(propertyPath))
                return false;

            // A dotted path also gets a wildcard form built from its first segment only:
            // "Customer.Address.City" becomes "customer.*".
            propertyPathWithReplaceToAsterisk = !propertyPath.Contains('.') ? propertyPath.ToLower()
                                                                            : string.Format("{0}.*", propertyPath.Split('.').FirstOrDefault()).ToLower();

            var includeIsContainPropertyPath = includeFieldList.Contains(propertyPath);
            var includeIsContainPropertyPathWithReplaceToAsterisk = includeFieldList.Contains(propertyPathWithReplaceToAsterisk);
            var excludeIsContainPropertyPath = excludeFieldList.Contains(propertyPath);
            var excludeIsContainPropertyPathWithReplaceToAsterisk = excludeFieldList.Contains(propertyPathWithReplaceToAsterisk);


            // Include wins over exclude: a path listed in both is accepted.
            if (includeIsContainPropertyPath || includeIsContainPropertyPathWithReplaceToAsterisk)
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can be added.", propertyPath));
                }

                // если the field is in include collection, значит поле проходит по нему
                return true;
            }
            else if (excludeFieldList.Count == 0)
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can not be added, because it is not in IncludeFieldList and not in ExludeFieldList", propertyPath));
                }

                // если exclude collection is empty, то это означает, что полей нет в include collection, то аозвращаем ложь
                return false;
            }
            else if (excludeIsContainPropertyPath || excludeIsContainPropertyPathWithReplaceToAsterisk)
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can not be added.", propertyPath));
                }

                // если the field is in exclude collection, значит поле не проходит
                return false;
            }
            else
            {
                if (Debugger.IsAttached)
                {
                    Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can be added.", propertyPath));
                }

                // в остальных случаях возвращаем истину
                return true;
            }
        }

        /// <summary>
        /// Получить объекты-сущности по имени объекта типа QueryDomainEntityQuery
        /// </summary>
        static Type GetEntityTypeFromDomainContextByQueryName(DomainContext domainContext, string queryName)
        {
            // "Query" is appended unless the name already contains it anywhere: "Customers"
            // becomes "CustomersQuery", while "GetCustomersQuery" is used unchanged.
            queryName = queryName.Contains("Query") ? queryName : string.Format("{0}Query", queryName);
            // The match is on the exact method name. With overloads, the first method reflection
            // returns is used.
            var m = domainContext.GetType().GetMethods().Where(r => r.Name == queryName).FirstOrDefault();
            if (m == null)
            {
                if (Debugger.IsAttached)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("DomainContext is not have QueryMethod '{0}'.", queryName));
                }
                throw new Exception(string.Format("DomainContext is not have QueryMethod '{0}'.", queryName));
            }

            // The return type must be EntityQuery or derived from it. Its first generic argument
            // is the entity type, for example EntityQuery<Customer> gives Customer.
            if (!typeof(EntityQuery).IsAssignableFrom(m.ReturnType))
            {
                throw new NotImplementedException("Support for return types other than EntityQuery is not implemented.");
            }

            return m.ReturnType.GetGenericArguments()[0];
        }

        /// <summary>
        /// Keeps public instance properties that have both a getter and a setter and whose type is
        /// exactly bool, int, decimal, byte, string, DateTime or a direct Entity subclass. Nullable
        /// types such as int?, and types such as long, double or Guid, are excluded. The result is
        /// a list, possibly empty.
        /// </summary>
        static List<PropertyInfo> GetEntityProperties(this Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(r => r.CanRead && r.CanWrite && 
                                    ((r.PropertyType == typeof(bool) ||
                                      r.PropertyType == typeof(int) ||
                                      r.PropertyType == typeof(decimal) ||
                                      r.PropertyType == typeof(byte) ||
                                      r.PropertyType == typeof(string) ||
                                      r.PropertyType == typeof(DateTime)) || r.PropertyType.BaseType == typeof(Entity))).ToList();
        }

        /// <summary>
        /// Returns the first DisplayAttribute on the property, inherited ones included, or null. As
        /// a side effect it records a binding mode under "EntityName.PropertyName"; the first entry
        /// for a key is kept.
        /// </summary>
        static DisplayAttribute GetPropertyDisplayAttribute(string entityName, PropertyInfo propertyInfo, IDictionary<string, BindingMode> bindingModes)
        {
            // Check the Display Attribute update settings
            DisplayAttribute displayAttribute = propertyInfo.GetCustomAttributes(typeof(DisplayAttribute), true).Cast<DisplayAttribute>().FirstOrDefault();
            // When AutoGenerateField is explicitly false, no binding mode is recorded. The
            // attribute is still returned, and the caller still lists the field.
            if (displayAttribute != null && displayAttribute.GetAutoGenerateField().HasValue
                && !displayAttribute.GetAutoGenerateField().Value)
            {
                // If we were explicitly told to make the field invisible, skip checking the accessors
            }
            else if (propertyInfo.GetSetMethod() != null)
            {
                // If this property has a public setter, bind it two-way
                if (!bindingModes.ContainsKey(string.Format("{0}.{1}", entityName, propertyInfo.Name)))
                    bindingModes.Add(string.Format("{0}.{1}", entityName, propertyInfo.Name), BindingMode.TwoWay);
            }
            else
            {
                // If it's read-only, bind it one-way
                if (!bindingModes.ContainsKey(string.Format("{0}.{1}", entityName, propertyInfo.Name)))
                    bindingModes.Add(string.Format("{0}.{1}", entityName, propertyInfo.Name), BindingMode.OneWay);
            }

            return displayAttribute;
        }

        /// <summary>
        /// Resolves display name, path and type for one property. A configured DomainEntityField
        /// wins for the name and path. Without one, the name comes from the DisplayAttribute's
        /// Name, then its ShortName, then the property name. Example: [Display(ShortName = "Qty")]
        /// on Quantity with no configured field gives "Qty", "Quantity", int.
        /// </summary>
        static void GetEntityFieldInfo(PropertyInfo propertyInfo, DomainEntityField domainEntityField, DisplayAttribute displayAttribute, out string displayName, out string propertyPath, out Type propertyType)
        {
            if (displayAttribute != null)
            {
                if (domainEntityField == null)
                {
                    // GetName and GetShortName return localized text when the attribute names a
                    // resource type.
                    displayName = displayAttribute.GetName();
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = displayAttribute.GetShortName();
                        if (string.IsNullOrEmpty(displayName))
                            displayName = propertyInfo.Name;
                    }
                    propertyPath = propertyInfo.Name;
                    propertyType = propertyInfo.PropertyType;
                }
                else
                {
                    displayName = domainEntityField.DisplayName;
                    domainEntityField.DisplayName = displayName;
                    // Writes the reflected type into the caller's configured field, so the entry
                    // in the passed collection is updated as a side effect.
                    domainEntityField.PropertyType = propertyInfo.PropertyType;
                    propertyPath = domainEntityField.PropertyPath;
                    propertyType = domainEntityField.PropertyType;
                }
            }
            else
            {
                if (domainEntityField == null)
                {
                    displayName = propertyInfo.Name;
                    propertyPath = propertyInfo.Name;
                    propertyType = propertyInfo.PropertyType;
                }
                else
                {
                    // Without a display attribute, a configured field still supplies the name and
                    // path, and it gets the reflected type written into it.
                    displayName = domainEntityField.DisplayName;
                    domainEntityField.PropertyType = propertyInfo.PropertyType;
                    propertyPath = domainEntityField.PropertyPath;
                    propertyType = domainEntityField.PropertyType;
                }
            }
        }

        #endregion
    }
}
