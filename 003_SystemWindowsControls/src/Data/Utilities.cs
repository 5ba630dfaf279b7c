using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Data;

namespace System.Windows.Controls.Data
{
    /// <summary>
    /// Utilities is a static class which contain methods witch can help compare, copy, convert instanses 
    /// of objects: Utilities.ParseStringAsListOfString(), Utilities.DDSFilterDescriptorsEqual(), etc.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Method parse input string and return List<string> of input string parts, separated by ','.
        /// </summary>
        /// <param name="source">String - Value of the query's name.</param>
        /// <returns>List<string></returns>
        public static List<string> ParseStringAsListOfString(string source)
        {
            List<string> returnList;
            // Null, empty and whitespace-only input all give an empty list, never null.
            if (string.IsNullOrWhiteSpace(source))
                returnList = new List<string>();
            else
            {
                // Only space characters are removed before splitting, and RemoveEmptyEntries drops
                // the gaps left by doubled or trailing commas; for example " Name , Customer.* ,,"
                // becomes ["Name", "Customer.*"].
                var items = source.Replace(" ", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Lowercasing with the current culture gives ["name", "customer.*"] for the
                // example above.
                returnList = items.Select(r => r.ToLower()).ToList();
            }
            return returnList;
        }

        /// <summary>
        /// Method rturn true if DomainDataSource.FilterDescriptors equal to DataGridFilterItemList.
        /// </summary>
        /// <param name="dds">DomainDataSource DataGridFilterItemList.</param>
        /// <param name="dataGridFilterItems">List<DataGridFilterItem>: input list</param>
        /// <returns>bool</returns>
        public static bool DDSFilterDescriptorsEqual(this DomainDataSource dds, List<DataGridFilterItem> dataGridFilterItems)
        {
            // A null source is reported as unequal, even when the item list is also null.
            if (dds == null)
                return false;

            // Null or empty items against a source that still holds descriptors means they differ.
            if ((dataGridFilterItems == null || dataGridFilterItems.Count == 0)
                && dds.FilterDescriptors.Count > 0)
                return false;

            // Reaching here with a null list means the source has no descriptors, so both sides
            // are empty.
            if (dataGridFilterItems == null)
                return true;

            // With equal counts and matching that allows reuse, items [A, A] against descriptors
            // [A, B] still compare equal.
            if (dataGridFilterItems.Count != dds.FilterDescriptors.Count)
                return false;

            // Each item has to find some equal descriptor on the source. Order is ignored, and
            // duplicate items may match the same descriptor.
            foreach (DataGridFilterItem dataGridFilterItem in dataGridFilterItems)
            {
                bool isEqual = false;
                foreach (FilterDescriptor ddsItem in dds.FilterDescriptors)
                {
                    // Descriptors are compared field by field, with Value and IgnoredValue
                    // compared by their ToString text.
                    if (FilterDescriptorsEqual(dataGridFilterItem.FilterDescriptor, ddsItem))
                    {
                        isEqual = true;
                        break;
                    }
                }

                // The first item with no matching descriptor ends the check with false.
                if (!isEqual)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copy Debug DomainDataSource's FilterDescriptors to DataGridFilterItemGroup
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DomainEntityFieldList">List<DomainEntityField></param>
        /// <param name="DataGridFilterItems">List<DataGridFilterItem>: output list</param>
        /// <returns></returns>
        public static void GetDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridFilterItem> DataGridFilterItems)
        {
            // With a null source the output list is left untouched, so it keeps whatever it held
            // before.
            if (dds == null)
                return;

            // The output list is cleared and refilled in the source's order; a null output list
            // throws here.
            DataGridFilterItems.Clear();
            foreach (FilterDescriptor ddsItem in dds.FilterDescriptors)
            {
                // Each wrapper gets a new FilterDescriptor, so editing the wrappers does not
                // change the source until SetToDDSFilterDescriptorsCopy writes them back.
                DataGridFilterItems.Add(
                    new DataGridFilterItem(DomainEntityFieldList)
                    {
                        FilterDescriptor = GetFilterDescriptorCopy(ddsItem)
                    });
            }
        }

        /// <summary>
        /// Set DataGridFilterItemGroup to DomainDataSource's FilterDescriptors
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DataGridFilterItems">List<DataGridFilterItem></param>
        /// <returns></returns>
        public static void SetToDDSFilterDescriptorsCopy(this DomainDataSource dds, List<DataGridFilterItem> DataGridFilterItems)
        {
            if (dds == null)
                return;

            // Clearing first makes the source hold exactly the wrappers' descriptors, in list
            // order.
            dds.FilterDescriptors.Clear();
            foreach (DataGridFilterItem dataGridFilterItem in DataGridFilterItems)
            {
                // Copies are added rather than the wrappers' own descriptors, so later edits to a
                // wrapper do not reach the source; a wrapper whose FilterDescriptor is null throws
                // inside GetFilterDescriptorCopy.
                dds.FilterDescriptors.Add(GetFilterDescriptorCopy(dataGridFilterItem.FilterDescriptor));
            }
        }

        /// <summary>
        /// Method rturn true if DomainDataSource.SortDescriptors equal to DataGridSortItemList.
        /// </summary>
        /// <param name="dds">DomainDataSource DataGridFilterItemList.</param>
        /// <param name="dataGridSortItems">List<DataGridSortItem>: input list</param>
        /// <returns>bool</returns>
        public static bool DDSSortDescriptorsEqual(this DomainDataSource dds, List<DataGridSortItem> dataGridSortItems)
        {
            // A null source is reported as unequal, even when the item list is also null.
            if (dds == null)
                return false;

            // Null or empty items against a source that still holds sort descriptors means they
            // differ.
            if ((dataGridSortItems == null || dataGridSortItems.Count == 0)
                && dds.SortDescriptors.Count > 0)
                return false;

            // A null list here means the source has no sort descriptors either.
            if (dataGridSortItems == null)
                return true;

            // The count check lets the loop below index both sides safely.
            if (dataGridSortItems.Count != dds.SortDescriptors.Count)
                return false;

            // Unlike filters, sorts are matched by position, so [Name, Date] against [Date, Name]
            // is unequal.
            for (int i = 0; i < dataGridSortItems.Count; i++)
            {
                DataGridSortItem dataGridSortItem = dataGridSortItems[i];
                if (!SortDescriptorsEqual(dataGridSortItem.SortDescriptor, dds.SortDescriptors[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copy Debug DomainDataSource's SortDescriptors to DataGridSortItemGroup
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DomainEntityFieldList">List<DomainEntityField></param>
        /// <param name="DataGridSortItems">List<DataGridSortItem>: output list</param>
        /// <returns></returns>
        public static void GetDDSSortDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridSortItem> DataGridSortItems)
        {
            // With a null source the output list keeps its previous contents.
            if (dds == null)
                return;

            // The output is rebuilt in the source's order, with one wrapper per sort descriptor.
            DataGridSortItems.Clear();
            foreach (SortDescriptor ddsItem in dds.SortDescriptors)
            {
                // Each wrapper holds its own SortDescriptor copy and receives the same field list.
                DataGridSortItems.Add(
                    new DataGridSortItem(DomainEntityFieldList)
                    {
                        SortDescriptor = GetSortDescriptorCopy(ddsItem)
                    });
            }
        }

        /// <summary>
        /// Set DataGridSortItemGroup to DomainDataSource's SortDescriptors
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DataGridSortItems">List<DataGridSortItem></param>
        /// <returns></returns>
        public static void SetToDDSSortDescriptorsCopy(this DomainDataSource dds, List<DataGridSortItem> DataGridSortItems)
        {
            if (dds == null)
                return;

            // After clearing, the source holds copies of the wrappers' sort descriptors in list
            // order, so that order sets which sort applies first.
            dds.SortDescriptors.Clear();
            foreach (DataGridSortItem DataGridSortItem in DataGridSortItems)
            {
                dds.SortDescriptors.Add(GetSortDescriptorCopy(DataGridSortItem.SortDescriptor));
            }
        }

        /// <summary>
        /// Method rturn true if DomainDataSource.GroupDescriptors equal to DataGridGroupItemList.
        /// </summary>
        /// <param name="dds">DomainDataSource DataGridFilterItemList.</param>
        /// <param name="dataGridGroupItems">List<DataGridGroupItem>: input list</param>
        /// <returns>bool</returns>
        public static bool DDSGroupDescriptorsEqual(this DomainDataSource dds, List<DataGridGroupItem> dataGridGroupItems)
        {
            // A null source is reported as unequal, even when the item list is also null.
            if (dds == null)
                return false;

            // Null or empty items against a source that still holds group descriptors means they
            // differ.
            if ((dataGridGroupItems == null || dataGridGroupItems.Count == 0) && dds.GroupDescriptors.Count > 0)
                return false;

            // A null list here means the source has no group descriptors either.
            if (dataGridGroupItems == null)
                return true;

            // The count check lets the loop below index both sides safely.
            if (dataGridGroupItems.Count != dds.GroupDescriptors.Count)
                return false;

            // Groups are matched by position, so the same paths in a different order compare
            // unequal.
            for (int i = 0; i < dataGridGroupItems.Count; i++)
            {
                DataGridGroupItem dataGridGroupItem = dataGridGroupItems[i];
                if (!GroupDescriptorsEqual(dataGridGroupItem.GroupDescriptor, dds.GroupDescriptors[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copy Debug DomainDataSource's GroupDescriptors to DataGridGroupItemGroup
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DomainEntityFieldList">List<DomainEntityField></param>
        /// <param name="DataGridGroupItems">List<DataGridGroupItem>: output list</param>
        /// <returns></returns>
        public static void GetDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DomainEntityField> DomainEntityFieldList, List<DataGridGroupItem> DataGridGroupItems)
        {
            if (dds == null)
                return;

            // The output is rebuilt in the source's order, with one wrapper per group descriptor.
            DataGridGroupItems.Clear();
            foreach (GroupDescriptor ddsItem in dds.GroupDescriptors)
            {
                // Each wrapper holds a fresh GroupDescriptor, and only PropertyPath is carried
                // over.
                DataGridGroupItems.Add(
                    new DataGridGroupItem(DomainEntityFieldList)
                    {
                        GroupDescriptor = GetGroupDescriptorCopy(ddsItem)
                    });
            }
        }

        /// <summary>
        /// Set DataGridGroupItemGroup to DomainDataSource's GroupDescriptors
        /// </summary>
        /// <param name="dds">DomainDataSource</param>
        /// <param name="DataGridGroupItems">List<DataGridGroupItem></param>
        /// <returns></returns>
        public static void SetToDDSGroupDescriptorsCopy(this DomainDataSource dds, List<DataGridGroupItem> DataGridGroupItems)
        {
            if (dds == null)
                return;

            // After clearing, the source holds copies of the wrappers' group descriptors in list
            // order.
            dds.GroupDescriptors.Clear();
            foreach (DataGridGroupItem DataGridGroupItem in DataGridGroupItems)
            {
                dds.GroupDescriptors.Add(GetGroupDescriptorCopy(DataGridGroupItem.GroupDescriptor));
            }
        }

        #region Private methods of previous methods

        /// <summary>
        /// Builds a new FilterDescriptor with the same five property values; a null argument throws
        /// NullReferenceException.
        /// </summary>
        private static FilterDescriptor GetFilterDescriptorCopy(FilterDescriptor FilterDescriptor)
        {
            return new FilterDescriptor()
            {
                PropertyPath = FilterDescriptor.PropertyPath,
                Operator = FilterDescriptor.Operator,
                Value = FilterDescriptor.Value,
                IgnoredValue = FilterDescriptor.IgnoredValue,
                IsCaseSensitive = FilterDescriptor.IsCaseSensitive
            };
        }

        private static bool ObjectsEqual(object o1, object o2)
        {
            // Compares by ToString text, so the number 5 and the string "5" are equal; two nulls
            // are equal and one null is not.
            return (o1 == null && o2 == null) || (o1 != null && o2 != null && o1.ToString().Equals(o2.ToString()));
        }

        private static bool FilterDescriptorsEqual(FilterDescriptor descr1, FilterDescriptor descr2)
        {
            // Two null descriptors count as equal, and exactly one null counts as unequal.
            if (descr1 == null && descr2 == null)
                return true;
            if (descr1 == null && descr2 != null || descr1 != null && descr2 == null)
                return false;

            // PropertyPath uses string.Equals, which is ordinal and case-sensitive, so "Name" and
            // "name" differ; Operator and IsCaseSensitive must match exactly.
            return descr1.PropertyPath.Equals(descr2.PropertyPath)
                && descr1.Operator == descr2.Operator
                && ObjectsEqual(descr1.Value, descr2.Value)
                && ObjectsEqual(descr1.IgnoredValue, descr2.IgnoredValue)
                && descr1.IsCaseSensitive == descr2.IsCaseSensitive;
        }

        /// <summary>
        /// Only PropertyPath and Direction are carried into the new descriptor.
        /// </summary>
        private static SortDescriptor GetSortDescriptorCopy(SortDescriptor SortDescriptor)
        {
            return new SortDescriptor()
            {
                PropertyPath = SortDescriptor.PropertyPath,
                Direction = SortDescriptor.Direction
            };
        }

        /// <summary>
        /// Null handling matches FilterDescriptorsEqual: two nulls are equal, exactly one null is
        /// unequal.
        /// </summary>
        private static bool SortDescriptorsEqual(SortDescriptor descr1, SortDescriptor descr2)
        {
            if (descr1 == null && descr2 == null)
                return true;
            if (descr1 == null && descr2 != null || descr1 != null && descr2 == null)
                return false;

            // Equal only when path (ordinal, case-sensitive) and direction both match.
            return descr1.PropertyPath.Equals(descr2.PropertyPath)
                && descr1.Direction == descr2.Direction;
        }

        /// <summary>
        /// Method return copy of Input GoupDescriptor.
        /// </summary>
        /// <param name="GroupDescriptor">Input GroupDescriptor: DataGridGroupItem.GroupDescriptor</param>
        /// <returns>GroupDescriptor</returns>
        public static GroupDescriptor GetGroupDescriptorCopy(GroupDescriptor GroupDescriptor)
        {
            // Only PropertyPath is copied; a null argument throws NullReferenceException.
            return new GroupDescriptor()
            {
                PropertyPath = GroupDescriptor.PropertyPath
            };
        }

        /// <summary>
        /// Equality is decided by PropertyPath alone, after the same null handling as the other
        /// comparers.
        /// </summary>
        private static bool GroupDescriptorsEqual(GroupDescriptor descr1, GroupDescriptor descr2)
        {
            if (descr1 == null && descr2 == null)
                return true;
            if (descr1 == null && descr2 != null || descr1 != null && descr2 == null)
                return false;

            return descr1.PropertyPath.Equals(descr2.PropertyPath);
        }

        #endregion Private methods of previous methods

        /// <summary>
        /// Method Refresh DataGrid ItemsSource Bindings.
        /// </summary>
        /// <param name="dg">DataGrid</param>
        /// <param name="ItemsSource">IEnumerable</param>
        /// <returns></returns>
        public static void DataGridRefreshItemsSource(this DataGrid dg, IEnumerable ItemsSource)
        {
            // A null grid is ignored without error.
            if (dg == null)
                return;

            // Clearing first makes the grid rebind even when the same collection instance is
            // passed again, since assigning an unchanged value would not count as a change.
            dg.ItemsSource = null;
            dg.ItemsSource = ItemsSource;
            // When the rebind leaves nothing selected and the source has at least one item, the
            // first row is selected.
            if (ItemsSource != null && dg.SelectedIndex == -1)
            {
                // Taking only the first element tests for emptiness on any IEnumerable, which may
                // have no Count.
                bool itemsIsEmpty = true;
                foreach (var item in ItemsSource)
                {
                    itemsIsEmpty = false;
                    break;
                }

                if (!itemsIsEmpty)
                    dg.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Method return List<DomainEntityField> which including fields which query has.
        /// </summary>
        /// <param name="dds">DomainDataSource: From it client side ad Entity are get</param>
        /// <param name="includeFieldList">List<string>: Query fields which client wants to include</param>
        /// <param name="excludeFieldList">List<string>: Query fields which client wants to exclude</param>
        /// <param name="domainEntityFieldCollection">DomainEntityFieldCollection: IncludedFields property, from XAML</param>
        /// <returns>List<DomainEntityField></returns>
        public static List<DomainEntityField> GetListOfDomainEntityFields(DomainDataSource dds, List<string> includeFieldList, List<string> excludeFieldList, DomainEntityFieldCollection domainEntityFieldCollection)
        {
            // The early exits below return this list while it is still empty.
            List<DomainEntityField> domainEntityFields = new List<DomainEntityField>();
            // Keyed by "EntityName.PropertyName" and filled by GetPropertyDisplayAttribute for
            // both the entity and its related entities; it exists only for this call.
            IDictionary<string, BindingMode> bindingModes = new Dictionary<string, BindingMode>();

            // Diagnostic output is written only while a debugger is attached.
            if (Debugger.IsAttached)
            {
                Debug.WriteLine(string.Format("IncludeFieldList: {0}", string.Join(",", includeFieldList)));
                Debug.WriteLine(string.Format("ExcludeFieldList: {0}", string.Join(",", excludeFieldList)));
            }
            // With no source or no query name the entity type cannot be resolved, so an empty list
            // is returned.
            if (dds == null || string.IsNullOrWhiteSpace(dds.QueryName))
            {
                if (Debugger.IsAttached)
                    Debug.WriteLine("DomainDataSource is Null or QueryName is empty, next work of 'GetListOfDomainEntityFields' method can't be done, exiting.");

                return domainEntityFields;
            }

            // Throws when the context has no such query method or its return type is not an
            // EntityQuery; these exceptions reach the caller.
            Type type = GetEntityTypeFromDomainContextByQueryName(dds.DomainContext, dds.QueryName);
            // Only public instance properties marked with DataMember or Association are returned.
            var entityMembers = type.GetEntityMembers();
            if (entityMembers == null)
            {
                if (Debugger.IsAttached)
                    Debug.WriteLine("EntityType is not have properties.");

                return domainEntityFields;
            }

            if (Debugger.IsAttached)
                Debug.WriteLine(string.Format("Entity: '{0}'", type.Name));

            // Each property adds at most one field, or one field per member of its related entity
            // when it is an association.
            foreach (PropertyInfo propertyInfo in entityMembers)
            {
                // Indexers are skipped because they need arguments to read.
                if (propertyInfo.GetIndexParameters().Length > 0)
                    continue;

                // Called also for its side effect of recording a binding mode for this property.
                var displayAttribute = GetPropertyDisplayAttribute(type.Name, propertyInfo, bindingModes);
                string displayName = string.Empty;
                string propertyPath = string.Empty;
                Type propertyType = null;
                int orderId = 0;

                // The XAML override is matched by property name ignoring case; the first match
                // wins.
                var domainEntityField = domainEntityFieldCollection.FirstOrDefault(r => r.PropertyPath.ToLower() == propertyInfo.Name.ToLower());
                // The out values combine the DisplayAttribute, the override and the property
                // itself, as worked out in GetEntityFieldInfo.
                GetEntityFieldInfo(propertyInfo, domainEntityField, displayAttribute, out displayName, out propertyPath, out propertyType, out orderId);

                #region if Property IsAssociation

                // Only the exact AssociationAttribute type is recognized here, not subclasses of
                // it.
                if (propertyInfo.GetCustomAttributes(true).Where(r => r.GetType() == typeof(AssociationAttribute)).Count() > 0)
                {
                    Type relatedEntityType = null;
                    // Every related field takes the parent's order and display name as its prefix;
                    // for example, a Customer property displayed as "Client" with order 3 yields
                    // fields such as "Client.City", each with order 3.
                    int relatedIndexId = orderId;
                    string relatedDisplayName = displayName;
                    string relatedPropertyName = propertyInfo.Name;
                    string relatedEntityTypeName = propertyInfo.PropertyType.Name;

                    // A generic type whose direct base is object is treated as a collection of
                    // related entities, and its first type argument gives the entity type.
                    if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.BaseType == typeof(object))
                    {
                        relatedEntityType = propertyInfo.PropertyType.GetEntityTypeFromGeneric();
                        if (Debugger.IsAttached)
                            Debug.WriteLine(string.Format("Related EntityCollection: Name='{0}', TypeName='{1}', DisplayName='{2}', orderId='{3}'", relatedPropertyName, relatedEntityType.Name, relatedDisplayName, relatedIndexId));
                    }
                    // A non-generic type deriving directly from Entity is treated as a single
                    // related entity; types deriving from it further down the hierarchy match
                    // neither test.
                    if (!propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.BaseType == typeof(Entity))
                    {
                        if (string.IsNullOrWhiteSpace(relatedEntityTypeName))
                        {
                            if (Debugger.IsAttached)
                            {
                                Debug.WriteLine(string.Format("Cant get RelatedEntity TypeName of Entity '{0}'", propertyInfo.Name));
                                continue;
                            }
                        }
                        if (Debugger.IsAttached)
                            Debug.WriteLine(string.Format("Related Entity: Name='{0}', TypeName='{1}', DisplayName='{2}', orderId='{3}'", relatedPropertyName, relatedEntityTypeName, relatedDisplayName, relatedIndexId));
                        relatedEntityType = propertyInfo.PropertyType;
                    }

                    // An association matching neither shape adds no field at all.
                    if (relatedEntityType == null)
                    {
                        if (Debugger.IsAttached)
                            Debug.WriteLine("Related Entity/EntityCollection is null, continue parsing.");
                        continue;
                    }

                    // Related members are expanded one level only; an association on the related
                    // entity is listed as a plain dotted field and not followed further.
                    foreach (PropertyInfo RelatedPropertyInfo in relatedEntityType.GetEntityMembers())
                    {
                        // Related fields get dotted paths such as "Customer.City".
                        string relatedPropertyPath = string.Format("{0}.{1}", relatedPropertyName, RelatedPropertyInfo.Name);
                        // Overrides for related fields are looked up by the full dotted path,
                        // ignoring case.
                        var relatedDomainEntityField = domainEntityFieldCollection.FirstOrDefault(r => r.PropertyPath.ToLower() == relatedPropertyPath.ToLower());
                        // The binding-mode key uses the related type name, for example
                        // "Customer.City".
                        var relatedPropertyDisplayAttribute = GetPropertyDisplayAttribute(relatedEntityTypeName, RelatedPropertyInfo, bindingModes);
                        // The out propertyPath and orderId are not used below; the dotted path and
                        // the parent's order take their place.
                        GetEntityFieldInfo(RelatedPropertyInfo, relatedDomainEntityField, relatedPropertyDisplayAttribute, out displayName, out propertyPath, out propertyType, out orderId);

                        string debugMessage = string.Format("RelatedEntityField: displayName='{0}', propertyPath='{1}', propertyType='{2}', orderId='{3}'", displayName, relatedPropertyPath, propertyType.Name, relatedIndexId);
                        // Either way the display name is prefixed with the parent's display name,
                        // giving for example "Client.City", or "Client.Town" when City has a
                        // display name of "Town".
                        if (displayName == RelatedPropertyInfo.Name)
                        {
                            displayName = string.Format("{0}.{1}", relatedDisplayName, RelatedPropertyInfo.Name);
                        }
                        else
                        {
                            displayName = string.Format("{0}.{1}", relatedDisplayName, displayName);
                        }

                        // A path such as "customer.city" is tested against both its own entry and
                        // the "customer.*" wildcard in the lists.
                        if (IsEntityFieldCanAdded(relatedPropertyPath, includeFieldList, excludeFieldList))
                        {
                            debugMessage += " IsAdded";
                            domainEntityFields.Add(new DomainEntityField()
                            {
                                PropertyPath = relatedPropertyPath,
                                DisplayName = displayName,
                                PropertyType = propertyType,
                                OrderId = relatedIndexId
                            });
                        }
                        else
                        {
                            debugMessage += " Is in ExcludeFieldList";
                        }

                        if (Debugger.IsAttached)
                            Debug.WriteLine(debugMessage);
                    }
                }

                #endregion if Property IsAssociation

                // If Property not IsAssociation
                else if (propertyInfo.GetCustomAttributes(true).Where(r => r.GetType() == typeof(DataMemberAttribute)).Count() > 0)
                {
                    string debugMessage = string.Format("EntityField: displayName='{0}', propertyPath='{1}', propertyType='{2}', orderId='{3}'", displayName, propertyPath, propertyType.Name, orderId);
                    // The path from GetEntityFieldInfo may be the override's own PropertyPath,
                    // with its casing.
                    if (IsEntityFieldCanAdded(propertyPath, includeFieldList, excludeFieldList))
                    {
                        debugMessage += " IsAdded";
                        domainEntityFields.Add(new DomainEntityField()
                        {
                            PropertyPath = propertyPath,
                            DisplayName = displayName,
                            PropertyType = propertyType,
                            OrderId = orderId
                        });
                    }
                    else
                    {
                        debugMessage += " Is in ExcludeFieldList";
                    }

                    if (Debugger.IsAttached)
                        Debug.WriteLine(debugMessage);
                }
            }

            // OrderBy is stable, so fields with the same OrderId, such as all fields of one
            // related entity, keep the order in which they were added.
            return domainEntityFields.OrderBy(r => r.OrderId).ToList();
        }

        /// <summary>
        /// Get Available Localizations by FilterOperators List of Field.
        /// </summary>
        /// <param name="folc">FilterOperatorLocalizationCollection Folc</param>
        /// <param name="filterOperatorListByFieldType">List<FilterOperator> of Field - Input Field DataType</param>
        /// <returns>IList<string></returns>
        public static IList<string> GetListOfFilterOperatorNames(FilterOperatorLocalizationCollection folc, List<FilterOperator> filterOperatorListByFieldType)
        {
            // Localized or plain operator names, in the order described below.
            var availabel = new List<string>();
            // The literal public fields of an enum are its named members, so "all" lists every
            // FilterOperator name.
            var all = typeof(FilterOperator).GetFields().Where(field => field.IsLiteral);

            bool isDefined = false;
            // When a localization collection is given, even an empty one, only its entries are
            // used and the enum names are not a fallback; an empty collection yields an empty
            // list.
            if (folc != null)
            {
                foreach (var fol in folc)
                {
                    // Entries are kept in collection order, and an operator listed twice
                    // contributes both of its strings.
                    if (filterOperatorListByFieldType.Contains(fol.Operator))
                    {
                        availabel.Add(fol.Localization);
                    }
                }
                isDefined = true;
            }

            if (!isDefined)
            {
                foreach (var fieldInfo in all)
                {
                    // Parsing a member's own name gives that member back, so only the operators
                    // allowed for the field type are listed by name.
                    if (filterOperatorListByFieldType.Contains((FilterOperator)Enum.Parse(typeof(FilterOperator), fieldInfo.Name, true)))
                    {
                        availabel.Add(fieldInfo.Name);
                    }
                }
            }

            return availabel;
        }

        /// <summary>
        /// Get Available Localizations of List of SortDirection.
        /// </summary>
        /// <param name="sdlc">SortDirectionLocalizationCollection sdlc</param>
        /// <returns>IList<string></returns>
        public static IList<string> GetListOfSortDirectionNames(SortDirectionLocalizationCollection sdlc)
        {
            var availabel = new List<string>();
            var all = typeof(ListSortDirection).GetFields().Where(field => field.IsLiteral);

            bool isDefined = false;
            // Every localization entry is returned, without checking which direction it maps to;
            // an empty collection gives an empty list.
            if (sdlc != null)
            {
                foreach (var sdl in sdlc)
                {
                    availabel.Add(sdl.Localization);
                }
                isDefined = true;
            }

            if (!isDefined)
            {
                // Without localizations the enum names Ascending and Descending are returned.
                foreach (var fieldInfo in all)
                {
                    availabel.Add(fieldInfo.Name);
                }
            }

            return availabel;
        }

        /// <summary>
        /// Get FilterOperator value by its Localization.
        /// </summary>
        /// <param name="localization">String</param>
        /// <param name="localizationList">FilterOperatorLocalizationCollection</param>
        /// <returns>FilterOperator</returns>
        public static FilterOperator GetFilterOperatorByLocalization(string localization, FilterOperatorLocalizationCollection localizationList)
        {
            // Contains is the starting value, but a fallback parse below replaces it whenever no
            // localization matched.
            FilterOperator ret = FilterOperator.Contains;
            bool isDefined = false;
            // A null or empty collection skips straight to parsing the text as an enum name.
            if (localizationList != null && localizationList.Count > 0)
            {
                try
                {
                    // Text is matched ignoring case; no match gives null, and reading its Operator
                    // then throws, which the empty catch turns into the fallback parse, as it does
                    // for a null localization.
                    FilterOperatorLocalization filterOperatorLocalization = localizationList.Where(r => r.Localization.ToLower() == localization.ToLower()).FirstOrDefault();
                    // A matched entry whose Operator is not a named member, such as a value cast
                    // from an out-of-range number, also falls through to parsing.
                    if (CheckIsFilterOperatorDefined(filterOperatorLocalization.Operator))
                    {
                        ret = filterOperatorLocalization.Operator;
                        isDefined = true;
                    }
                }
                catch { }
            }

            if (!isDefined)
            {
                // Parses ignoring case, so "contains" gives Contains; text that is neither a
                // localization nor a member name throws ArgumentException to the caller.
                ret = (FilterOperator)Enum.Parse(typeof(FilterOperator), localization, true);
            }

            return ret;
        }

        /// <summary>
        /// Get Localization by FilterOperator value.
        /// </summary>
        /// <param name="filterOperator">FilterOperator</param>
        /// <param name="localizationList">FilterOperatorLocalizationCollection</param>
        /// <returns>String</returns>
        public static string GetLocalizationByFilterOperator(FilterOperator filterOperator, FilterOperatorLocalizationCollection localizationList)
        {
            // The enum name is returned when no localization is given for this operator.
            string localization = filterOperator.ToString();

            // When several entries map the same operator, the first one's text is used.
            if (localizationList != null && localizationList.Any(r => r.Operator == filterOperator))
            {
                localization = localizationList.Where(r => r.Operator == filterOperator).FirstOrDefault().Localization;
            }

            return localization;
        }

        /// <summary>
        /// Get ListSortDirection value by its Localization.
        /// </summary>
        /// <param name="localization">String</param>
        /// <param name="localizationList">SortDirectionLocalizationCollection</param>
        /// <returns>ListSortDirection</returns>
        public static ListSortDirection GetSortDescriptorByLocalization(string localization, SortDirectionLocalizationCollection localizationList)
        {
            // Ascending is the starting value, but a fallback parse below replaces it whenever no
            // localization matched.
            ListSortDirection ret = ListSortDirection.Ascending;
            bool isDefined = false;
            if (localizationList != null && localizationList.Count > 0)
            {
                try
                {
                    // Text is matched ignoring case; a missing match or null text throws, and the
                    // empty catch turns that into the fallback parse.
                    SortDirectionLocalization sortDirectionLocalization = localizationList.Where(r => r.Localization.ToLower() == localization.ToLower()).FirstOrDefault();
                    if (CheckIsSortDirectionDefined(sortDirectionLocalization.Direction))
                    {
                        ret = sortDirectionLocalization.Direction;
                        isDefined = true;
                    }
                }
                catch { }
            }

            if (!isDefined)
            {
                // Parses ignoring case, so "descending" gives Descending; unknown text throws
                // ArgumentException to the caller.
                ret = (ListSortDirection)Enum.Parse(typeof(ListSortDirection), localization, true);
            }

            return ret;
        }

        /// <summary>
        /// Get Localization by ListSortDirection value.
        /// </summary>
        /// <param name="sortDirection">ListSortDirection</param>
        /// <param name="localizationList">SortDirectionLocalizationCollection</param>
        /// <returns>String</returns>
        public static string GetLocalizationBySortDirection(ListSortDirection sortDirection, SortDirectionLocalizationCollection localizationList)
        {
            // The enum name is returned when no localization exists for this direction.
            string localization = sortDirection.ToString();

            if (localizationList != null && localizationList.Any(r => r.Direction == sortDirection))
            {
                // When several entries map the same direction, the first one's text is used.
                localization = localizationList.Where(r => r.Direction == sortDirection).FirstOrDefault().Localization;
            }

            return localization;
        }

        /// <summary>
        /// True only for values that name a member; for example, (FilterOperator)999 gives false.
        /// </summary>
        public static bool CheckIsFilterOperatorDefined(FilterOperator filterOperator)
        {
            bool returnValue = false;

            if (Enum.IsDefined(typeof(FilterOperator), filterOperator))
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// True only for values that name a ListSortDirection member.
        /// </summary>
        public static bool CheckIsSortDirectionDefined(ListSortDirection sortDirection)
        {
            bool returnValue = false;

            if (Enum.IsDefined(typeof(ListSortDirection), sortDirection))
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Method return true if field with propertyPath can be added according to include and exclude lists.
        /// </summary>
        /// <param name="propertyPath">Propertypath: Name of requared field</param>
        /// <param name="includeFieldList">List<string>: fields to include</param>
        /// <param name="excludeFieldList">List<string>: fields to exclude</param>
        /// <returns>bool</returns>
        public static bool IsEntityFieldCanAdded(string propertyPath, List<string> includeFieldList, List<string> excludeFieldList)
        {
            // With no include and no exclude entries, every field is allowed.
            if ((includeFieldList == null || includeFieldList.Count == 0)
                && (excludeFieldList == null || excludeFieldList.Count == 0))
            {
                return true;
            }

            // Lists are matched against the lowercased path, so their entries must be lowercase.
            propertyPath = propertyPath.ToLower();

            // An empty path is rejected once any list has entries.
            if (string.IsNullOrWhiteSpace(propertyPath))
            {
                return false;
            }

            // A plain path is its own base; a dotted path's base is a wildcard on its first
            // segment, so "customer.city" has the base "customer.*".
            string baseObjectFullPropertyPath = propertyPath.ToLower();
            if (propertyPath.Contains('.'))
            {
                baseObjectFullPropertyPath = string.Format("{0}.*", propertyPath.Split('.').FirstOrDefault()).ToLower();
            }

            // Both the exact path and the wildcard base are tested against each list.
            bool includeThis = includeFieldList.Contains(propertyPath);
            bool includeBase = includeFieldList.Contains(baseObjectFullPropertyPath);
            bool excludeThis = excludeFieldList.Contains(propertyPath);
            bool excludeBase = excludeFieldList.Contains(baseObjectFullPropertyPath);

            // Inclusion wins over exclusion: with "customer.city" included and "customer.*"
            // excluded, the field is added.
            if (includeThis || includeBase)
            {
                if (Debugger.IsAttached)
                    Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can be added.", propertyPath));
                return true;
            }
            else
            {
                // With only an include list, anything it does not name is rejected.
                if (excludeFieldList.Count == 0)
                {
                    if (Debugger.IsAttached)
                        Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can not be added, because it is not in IncludeFieldList and not in ExludeFieldList", propertyPath));

                    return false;
                }
                else
                {
                    // Once an exclude list has entries, anything not excluded is added even if the
                    // include list omits it; for example, with include ["name"] and exclude
                    // ["id"], "price" is added.
                    if (!excludeThis && !excludeBase)
                    {
                        if (Debugger.IsAttached)
                            Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can be added.", propertyPath));

                        return true;
                    }
                    else
                    {
                        if (Debugger.IsAttached)
                            Debug.WriteLine(string.Format("Method: IsEntityFieldCanAdded; PropertyPath: '{0}' is can not be added.", propertyPath));

                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the query method on the context and returns the entity type of the query it
        /// returns.
        /// </summary>
        private static Type GetEntityTypeFromDomainContextByQueryName(DomainContext domainContext, string queryName)
        {
            // "Query" is appended unless the name already contains it anywhere, so "GetCustomers"
            // becomes "GetCustomersQuery" and "GetCustomersQuery" is kept.
            queryName = queryName.Contains("Query") ? queryName : string.Format("{0}Query", queryName);

            // Only public methods are searched, and when several share the name the first one
            // found is used.
            var method = domainContext.GetType().GetMethods().Where(m => m.Name == queryName).FirstOrDefault();

            if (method == null)
            {
                if (Debugger.IsAttached)
                    Debug.WriteLine(string.Format("DomainContext is not have QueryMethod '{0}'.", queryName));
                throw new Exception(string.Format("DomainContext is not have QueryMethod '{0}'.", queryName));
            }

            // The return type must be assignable to EntityQuery, for example
            // EntityQuery<Customer>.
            if (!typeof(EntityQuery).IsAssignableFrom(method.ReturnType))
            {
                throw new NotImplementedException("Support for return types other than EntityQuery is not implemented.");
            }

            // The first generic argument of the return type is the entity, such as Customer; a
            // non-generic return type throws in GetEntityTypeFromGeneric.
            return method.ReturnType.GetEntityTypeFromGeneric();
        }

        /// <summary>
        /// Returns the first type argument; a non-generic type throws instead of returning null.
        /// </summary>
        private static Type GetEntityTypeFromGeneric(this Type type)
        {
            if (!type.IsGenericType)
            {
                throw new Exception("Type is not a Generic, cant get GenericArguments");
            }
            return type.GetGenericArguments()[0];
        }

        /// <summary>
        /// Returns public instance properties carrying DataMember or Association, with inherited
        /// attributes counted; the result is never null but may be empty.
        /// </summary>
        private static List<PropertyInfo> GetEntityMembers(this Type type)
        {
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;

            var AllPropertyInfos = type.GetProperties(bindingFlags).
                 Where(p => p.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0 || p.GetCustomAttributes(typeof(AssociationAttribute), true).Length > 0);

            return AllPropertyInfos.ToList();
        }

        /// <summary>
        /// Returns the first DisplayAttribute or null, and records a binding mode for the property
        /// unless the attribute sets AutoGenerateField to false.
        /// </summary>
        private static DisplayAttribute GetPropertyDisplayAttribute(string entityName, PropertyInfo propertyInfo, IDictionary<string, BindingMode> bindingModes)
        {
            DisplayAttribute displayAttribute = propertyInfo.GetCustomAttributes(typeof(DisplayAttribute), true).Cast<DisplayAttribute>().FirstOrDefault();

            // GetAutoGenerateField returns null when the attribute leaves it unset, which is not
            // false, so such fields are recorded too.
            if (displayAttribute == null || displayAttribute.GetAutoGenerateField() != false)
            {
                // GetSetMethod returns only a public setter, so properties with a private or no
                // setter are recorded as OneWay.
                if (propertyInfo.GetSetMethod() != null)
                {
                    // The first mode recorded for a key is kept, so a property met twice in one
                    // call is not added again.
                    if (!bindingModes.ContainsKey(string.Format("{0}.{1}", entityName, propertyInfo.Name)))
                    {
                        bindingModes.Add(string.Format("{0}.{1}", entityName, propertyInfo.Name), BindingMode.TwoWay);
                    }
                }
                else
                {
                    if (!bindingModes.ContainsKey(string.Format("{0}.{1}", entityName, propertyInfo.Name)))
                    {
                        bindingModes.Add(string.Format("{0}.{1}", entityName, propertyInfo.Name), BindingMode.OneWay);
                    }
                }
            }

            return displayAttribute;
        }

        /// <summary>
        /// Method returns Properties of an Entity EntityField Information.
        /// </summary>
        /// <param name="propertyInfo">PropertyInfo</param>
        /// <param name="domainEntityField">DomainEntityField</param>
        /// <param name="displayAttribute">DisplayAttribute</param>
        /// <param name="displayName">out string, DisplayName</param>
        /// <param name="propertyPath">out string, propertyPath</param>
        /// <param name="propertyType">out Type, propertyType</param>
        /// <param name="orderId">out int, orderId</param>
        private static void GetEntityFieldInfo(PropertyInfo propertyInfo, DomainEntityField domainEntityField, DisplayAttribute displayAttribute, out string displayName, out string propertyPath, out Type propertyType, out int orderId)
        {
            // Four cases follow: with or without a DisplayAttribute, each with or without an
            // override from the collection.
            if (displayAttribute != null)
            {
                int OrderId = 0;
                try
                {
                    // GetOrder returns null when Order is unset, and reading Value then throws;
                    // the catch leaves the order at 0.
                    OrderId = displayAttribute.GetOrder().Value;
                }
                catch { }

                // Without an override the display name falls back from Name to ShortName to the
                // property name.
                if (domainEntityField == null)
                {
                    displayName = displayAttribute.GetName();
                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = displayAttribute.GetShortName();
                        if (string.IsNullOrEmpty(displayName))
                            displayName = propertyInfo.Name;
                    }
                    propertyPath = propertyInfo.Name;
                    propertyType = propertyInfo.PropertyType;
                    orderId = OrderId;
                }
                else
                {
                    displayName = domainEntityField.DisplayName;
                    domainEntityField.DisplayName = displayName;
                    // The override's PropertyType is overwritten with the reflected type, which
                    // changes the item held in the caller's collection.
                    domainEntityField.PropertyType = propertyInfo.PropertyType;
                    // The path comes from the override, so its casing can differ from the property
                    // name.
                    propertyPath = domainEntityField.PropertyPath;
                    propertyType = domainEntityField.PropertyType;
                    // With a DisplayAttribute present the order comes from the attribute, and the
                    // override's OrderId is not used.
                    orderId = OrderId;
                }
            }
            else
            {
                // With neither attribute nor override, the property name serves as both display
                // name and path, with order 0.
                if (domainEntityField == null)
                {
                    displayName = propertyInfo.Name;
                    propertyPath = propertyInfo.Name;
                    propertyType = propertyInfo.PropertyType;
                    orderId = 0;
                }
                else
                {
                    // Without an attribute, the override supplies display name, path and order,
                    // and its PropertyType is again set from reflection.
                    displayName = domainEntityField.DisplayName;
                    domainEntityField.PropertyType = propertyInfo.PropertyType;
                    propertyPath = domainEntityField.PropertyPath;
                    propertyType = domainEntityField.PropertyType;
                    orderId = domainEntityField.OrderId;
                }
            }
        }
    }
}
