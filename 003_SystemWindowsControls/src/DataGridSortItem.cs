/*
 * Wraps a SortDescriptor and gives it a readable name by looking up the descriptor's property path
 * in the field list passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.ServiceModel.DomainServices.Client;
namespace System.Windows.Controls
{
    public sealed class DataGridSortItem
    {
        public DataGridSortItem(IList<DomainEntityField> DomainEntityFieldList)
        {
            this.domainEntityFieldList = DomainEntityFieldList;
        }
        public string DisplayName
        {
            get
            {
                DomainEntityField domainEntityField =
                    domainEntityFieldList.FirstOrDefault(r => r.PropertyPath == SortDescriptor.PropertyPath);

                // With no field whose PropertyPath matches, the raw path is shown; with
                // duplicates, FirstOrDefault takes the first match.
                if (domainEntityField == null) return this.SortDescriptor.PropertyPath;
                else return domainEntityField.DisplayName;
            }
        }
        public SortDescriptor SortDescriptor { get; set; }
        private IList<DomainEntityField> domainEntityFieldList { get; set; }
    }
}
