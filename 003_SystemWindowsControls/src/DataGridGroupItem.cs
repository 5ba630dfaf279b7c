/*
 * Pairs a GroupDescriptor with a list of DomainEntityField entries so that a grouping can be shown
 * under a readable name. DisplayName searches the list passed to the constructor for the first
 * field whose PropertyPath equals the descriptor's, so GroupDescriptor must be assigned before
 * DisplayName is read.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Controls
{
    /// <summary>
    /// DataGridGroupItem class
    /// </summary>
    public sealed class DataGridGroupItem
    {
        private GroupDescriptor _GroupDescriptor;
        private IList<DomainEntityField> domainEntityFieldList;

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                DomainEntityField domainEntityField = domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.GroupDescriptor.PropertyPath);
                // When no entry matches, the raw property path is returned, so an unmapped path
                // still gets a label.
                if (domainEntityField == null)
                    return this.GroupDescriptor.PropertyPath;
                return domainEntityField.DisplayName;
            }
        }


        /// <summary>
        /// 分组描述
        /// </summary>
        public GroupDescriptor GroupDescriptor
        {
            get { return this._GroupDescriptor; }
            set { this._GroupDescriptor = value; }
        }

        /// <summary>
        /// DataGridGroupItem constructor
        /// </summary>
        /// <param name="DomainEntityFieldList">DomainEntityField</param>
        public DataGridGroupItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.domainEntityFieldList = DomainEntityFieldList;
        }

    }
}
