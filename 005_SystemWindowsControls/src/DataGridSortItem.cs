/*
 * Pairs a SortDescriptor with the DomainEntityField list given to the constructor, so a sort can
 * be shown by its field's display name instead of its property path.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
namespace System.Windows.Controls
{
    public sealed class DataGridSortItem
    {

        private SortDescriptor sortDescriptor;

        private IList<DomainEntityField> domainEntityFieldList;

        public DataGridSortItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.domainEntityFieldList = DomainEntityFieldList;
           

        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Takes the first field whose PropertyPath equals the descriptor's path;
                // SortDescriptor must be set and a matching field must exist before this is read.
                return this.domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == this.SortDescriptor.PropertyPath).DisplayName;
            }
        }

        public SortDescriptor SortDescriptor
        {
            get { return this.sortDescriptor; }
            set { this.sortDescriptor = value; }
        }



    }
}
