/*
 * Names a DependencyObjectCollection of DomainEntityField items and adds no members of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
namespace System.Windows.Controls
{
    public class DomainEntityFieldCollection : DependencyObjectCollection<DomainEntityField>
    {

    }
}
