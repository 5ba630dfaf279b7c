/*
 * Pairs a filter descriptor with the field list it was built against, so a filter editor can show
 * the field's display name and type. DisplayName and FieldType both look up, on every read, the
 * first field whose PropertyPath equals the descriptor's PropertyPath. FilterDescriptor must
 * therefore be set before either property is read.
 */
using System;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    //--------------------------------------------------------------------------
    // Class   : DataGridFilterItem
    //
    // Summary : Класс DataGridFilterItem
    //
    // Description :
    //
    //--------------------------------------------------------------------------
    public sealed class DataGridFilterItem
    {
        #region Fields

        private FilterDescriptor filterDescriptor;
        /// <summary>
        /// The field holds the list reference as passed in, so later changes to the caller's list
        /// show up in the lookups.
        /// </summary>
        private IList<DomainEntityField> domainEntityFieldList;

        #endregion

        #region Properties

        public string DisplayName
        {
            get
            {
                return this.domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.FilterDescriptor.PropertyPath).DisplayName;
            }
        }

        public FilterDescriptor FilterDescriptor
        {
            get { return this.filterDescriptor; }
            set { this.filterDescriptor = value; }
        }

        public Type FieldType
        {
            get
            {
                return this.domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.FilterDescriptor.PropertyPath).PropertyType;
            }
        }

        private IList<DomainEntityField> DomainEntityFieldList
        {
            get { return this.domainEntityFieldList; }
            set { this.domainEntityFieldList = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Only the field list is taken here; Utilities assigns the descriptor afterwards with an
        /// object initializer.
        /// </summary>
        public DataGridFilterItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.DomainEntityFieldList = DomainEntityFieldList;
        } // DataGridFilterItem
        #endregion
    } // DataGridFilterItem class
} // System.Windows.Controls namespace
