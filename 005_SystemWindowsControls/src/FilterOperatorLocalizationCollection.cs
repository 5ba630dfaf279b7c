using System.Windows;

namespace System.Windows.Controls
{
    /// <summary>
    /// This class defines a convenience Dependency object collection developers can 
    /// use to hold FilterOperatorLocalization items.
    /// </summary>
    public class FilterOperatorLocalizationCollection : DependencyObjectCollection<FilterOperatorLocalization>
    {
    }
}
