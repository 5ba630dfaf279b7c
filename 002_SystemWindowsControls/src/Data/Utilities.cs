/*
 * Copies filter, sort and group descriptor collections by rebuilding each entry as a new
 * descriptor, and uses reflection to build string lists of a DomainDataSource current item's
 * property names and of the FilterOperator and ListSortDirection member names, suitable as ListBox
 * item sources. The methods are independent static helpers that share no state. Each copy method
 * clears the destination before filling it, so earlier entries are replaced, not merged.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Controls;

namespace System.Windows.Controls.Data
{
    public static class Utilities
    {
        /// <summary>
        /// Builds a new FilterDescriptor for each entry from its PropertyPath, Operator and Value,
        /// so editing the result leaves the input's descriptors untouched. A null input gives an
        /// empty collection rather than null.
        /// </summary>
        public static FilterDescriptorCollection GetCopyFilterDescriptors(FilterDescriptorCollection value)
        {
            FilterDescriptorCollection d = new FilterDescriptorCollection();

            if (value == null)
                return d;

            foreach(FilterDescriptor fd in value)
            {
                d.Add(new FilterDescriptor() { PropertyPath = fd.PropertyPath, Operator = fd.Operator, Value = fd.Value });
            }

            return d;
        }

        /// <summary>
        /// The create flags only swap a null argument for a local new collection; the parameters
        /// are passed by value, so a collection created for dest never reaches the caller. Example:
        /// source null, dest holding two entries, CreateSourceInstanceIfNull false gives a cleared
        /// dest and false; with the flag true, source becomes empty, dest is cleared and true is
        /// returned.
        /// </summary>
        public static bool SetCopyFilterDescriptors(FilterDescriptorCollection source, FilterDescriptorCollection dest, bool CreateSourceInstanceIfNull, bool CreateDestInstanceIfNull)
        {
            bool copyWasPerformed = false;

            if (CreateSourceInstanceIfNull && source == null)
            {
                source = new FilterDescriptorCollection();
            }

            if (CreateDestInstanceIfNull && dest == null)
            {
                dest = new FilterDescriptorCollection();
            }

            if (source == null || dest == null)
            {
                // A null source still empties a non-null destination, even though the method
                // reports false.
                if (source == null && dest != null)
                {
                    dest.Clear();
                }
                return copyWasPerformed;
            }


            dest.Clear();

            foreach (FilterDescriptor fd in source)
            {
                dest.Add(new FilterDescriptor() { PropertyPath = fd.PropertyPath, Operator = fd.Operator, Value = fd.Value });
            }


            copyWasPerformed = true;
            return copyWasPerformed;
        }

        /// <summary>
        /// Same contract as SetCopyFilterDescriptors but without the create flags: true only when
        /// both collections are non-null.
        /// </summary>
        public static bool SetCopySortDescriptors(SortDescriptorCollection source, SortDescriptorCollection dest)
        {
            bool copyWasPerformed = false;

            if (source == null || dest == null)
            {
                if (source == null && dest != null)
                {
                    dest.Clear();
                }
                return copyWasPerformed;
            }


            dest.Clear();

            foreach (SortDescriptor sd in source)
            {
                // Each copy is rebuilt from the string form of the original's PropertyPath value
                // and its Direction.
                dest.Add(new SortDescriptor(sd.PropertyPath.Value.ToString(), sd.Direction));
            }


            copyWasPerformed = true;
            return copyWasPerformed;
        }

        /// <summary>
        /// Group counterpart of the sort copy; only the property path is carried over to each new
        /// GroupDescriptor.
        /// </summary>
        public static bool SetCopyGroupDescriptors(GroupDescriptorCollection source, GroupDescriptorCollection dest)
        {
            bool copyWasPerformed = false;

            if (source == null || dest == null)
            {
                if (source == null && dest != null)
                {
                    dest.Clear();
                }
                return copyWasPerformed;
            }


            dest.Clear();

            foreach (GroupDescriptor gd in source)
            {
                dest.Add(new GroupDescriptor(gd.PropertyPath.Value.ToString()));
            }


            copyWasPerformed = true;
            return copyWasPerformed;
        }

        /// <summary>
        /// Gets a list of the PropertyPath names of the DomainDataSource's CurrentItem (C# property-style)
        /// for public instance properties that are not indexers, leaving out those whose DisplayAttribute
        /// sets AutoGenerateField to false.
        /// The returned list is IList[string] typed, so it can be used as an ItemsSource in a ListBox. 
        /// </summary>
        /// <param name="dds">The DomainDataSource instance. </param>
        /// <returns>IList{string}</returns>
        public static IList<string> GetListOfPropertyPathNames(DomainDataSource dds)
        {
            System.Collections.Generic.IList<string> list = new System.Collections.Generic.List<string>();
            System.Collections.Generic.IDictionary<string,System.Windows.Data.BindingMode> dict = new System.Collections.Generic.Dictionary<string,System.Windows.Data.BindingMode>();
            
            // Returns null, not an empty list, when there is no source or no current item, so
            // callers must check before binding.
            if (dds == null)
                return null;

            if (dds.DataView.CurrentItem == null)
                return null;
            

            // Reflects on the runtime type of the current item, so public properties of derived
            // and base classes are both included.
            PropertyInfo[] pInfo = dds.DataView.CurrentItem.GetType().GetProperties((BindingFlags.Instance | BindingFlags.Public));

            if (pInfo == null)
                return null;


            
            foreach (PropertyInfo pi in pInfo)
            {

                //skip indexed properties
                if (pi.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                //get any decorator attribute I might have
                DisplayAttribute chkDA = (from attrib in pi.GetCustomAttributes(typeof(DisplayAttribute), true)
                              select attrib as DisplayAttribute).FirstOrDefault();
                bool addedIt = false;

                //if the AutoGenerateField is set to false, then do not count this value
                //otherwise, we may process it
                if ((chkDA == null) || (chkDA.GetAutoGenerateField().HasValue == false) || (chkDA.GetAutoGenerateField().Value))
                {
                    // GetSetMethod() without arguments finds only a public setter, so a property
                    // with a non-public setter is recorded as OneWay.
                    if (pi.GetSetMethod() != null) //read & write - this is a read/write field
                        dict.Add(pi.Name, BindingMode.TwoWay);
                    else //it's read-only
                        dict.Add(pi.Name, BindingMode.OneWay);
                    addedIt = true;
                }
                

                if (addedIt)
                {
                    // The list order follows the order GetProperties returns, which reflection
                    // does not guarantee.
                    list.Add(pi.Name);
    
                }
            }

            return list;
        }

        /// <summary>
        /// An enum's members are its literal fields; the IsLiteral filter drops the enum's instance
        /// value field, so the list holds just the FilterOperator names.
        /// </summary>
        public static IList<string> GetListOfFilterOperationNames()
        {
            System.Collections.Generic.IList<string> list = new System.Collections.Generic.List<string>();

            FieldInfo[] fInfo = typeof(FilterOperator).GetFields();

            var filteredFieldInfo = from field in fInfo
                         where (field.IsLiteral)
                         select field;

            foreach (FieldInfo fi in filteredFieldInfo)
            {
                list.Add(fi.Name);
            }

            return list;
        }

        /// <summary>
        /// Uses the same literal-field technique as GetListOfFilterOperationNames, here giving
        /// Ascending and Descending.
        /// </summary>
        public static IList<string> GetListOfSortDirectionNames()
        {
            System.Collections.Generic.IList<string> list = new System.Collections.Generic.List<string>();

            FieldInfo[] fInfo = typeof(ListSortDirection).GetFields();

            var filteredFieldInfo = from field in fInfo
                         where (field.IsLiteral)
                         select field;

            foreach (FieldInfo fi in filteredFieldInfo)
            {
                list.Add(fi.Name);
            }

            return list;
        }
    }
}
