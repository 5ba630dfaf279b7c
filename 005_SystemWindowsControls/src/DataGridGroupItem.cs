/*
 * Wraps a group descriptor with the field list so a grouping editor can show the field's display
 * name. The name is looked up on each read as the first field whose PropertyPath matches the
 * descriptor's, so GroupDescriptor must be set before DisplayName is read.
 */
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    //--------------------------------------------------------------------------
    // Class   : DataGridGroupItem
    //
    // Summary : Класс DataGridGroupItem
    //
    // Description :
    //
    //--------------------------------------------------------------------------
    public sealed class DataGridGroupItem
    {
        #region Fields

        private GroupDescriptor groupDescriptor;
        private IList<DomainEntityField> domainEntityFieldList;
        #endregion

        #region Properties
        public string DisplayName
        {
            get
            {
                return this.domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.GroupDescriptor.PropertyPath).DisplayName;
            }
        }

        public GroupDescriptor GroupDescriptor
        {
            get { return this.groupDescriptor; }
            set { this.groupDescriptor = value; }
        }

        private IList<DomainEntityField> DomainEntityFieldList
        {
            get { return this.domainEntityFieldList; }
            set { this.domainEntityFieldList = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Stores the caller's list itself rather than a copy, and the descriptor is set later
        /// through the GroupDescriptor setter.
        /// </summary>
        public DataGridGroupItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.DomainEntityFieldList = DomainEntityFieldList;
        } // DataGridGroupItem
        #endregion
    } // DataGridGroupItem class
} // System.Windows.Controls namespace
