/*
 * Holds DomainEntityField items as a DependencyObjectCollection and adds no behavior of its own.
 */
using System.Windows;

namespace System.Windows.Controls
{
    public class DomainEntityFieldCollection : DependencyObjectCollection<DomainEntityField>
    {
        public DomainEntityFieldCollection()
        {
        }
    }
}
