/*
 * Pairs a FilterDescriptor with a list of DomainEntityField entries so that a filter can report a
 * readable name and a value type for its property path. DisplayName and FieldType each look up the
 * first field whose PropertyPath equals the descriptor's PropertyPath. The list comes from the
 * constructor, and FilterDescriptor must be set before either property is read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Controls
{
    /// <summary>
    /// DataGridFilterItem class
    /// </summary>
    public sealed class DataGridFilterItem
    {
        private FilterDescriptor _FilterDescriptor;
        private IList<DomainEntityField> domainEntityFieldList;

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The match is an exact string comparison on PropertyPath. When no entry matches,
                // the raw path is shown instead, so a path "Order.Total" with no entry displays as
                // "Order.Total".
                DomainEntityField domainEntityField = domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.FilterDescriptor.PropertyPath);
                if (domainEntityField == null)
                    return this.FilterDescriptor.PropertyPath;
                return domainEntityField.DisplayName;
            }
        }


        /// <summary>
        /// Filter descriptor
        /// </summary>
        public FilterDescriptor FilterDescriptor
        {
            get { return this._FilterDescriptor; }
            set { this._FilterDescriptor = value; }
        }

        /// <summary>
        /// Field type
        /// </summary>
        public Type FieldType
        {
            get
            {
                DomainEntityField domainEntityField = domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.FilterDescriptor.PropertyPath);
                // Null here means the field type is unknown; no default type is supplied.
                if (domainEntityField == null)
                    return null;
                return domainEntityField.PropertyType;
            }

        }

        /// <summary>
        /// DataGridFilterItem constructor
        /// </summary>
        /// <param name="DomainEntityFieldList">DomainEntityField</param>
        public DataGridFilterItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.domainEntityFieldList = DomainEntityFieldList;
        }

    }
}
