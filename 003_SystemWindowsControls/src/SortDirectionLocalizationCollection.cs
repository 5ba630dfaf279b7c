using System.Windows;

namespace System.Windows.Controls
{
    /// <summary>
    /// SortDirectionLocalizationCollection class
    /// </summary>
    public class SortDirectionLocalizationCollection : DependencyObjectCollection<SortDirectionLocalization>
    {
        /// <summary>
        /// SortDirectionLocalizationCollection constructor
        /// </summary>
        public SortDirectionLocalizationCollection() { }
    }
}
