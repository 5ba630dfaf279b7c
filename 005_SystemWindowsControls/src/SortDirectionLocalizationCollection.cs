/*
 * An ordered collection of sort direction texts; when one is passed to Utilities, its texts
 * replace the enum names entirely.
 */
using System.Windows.Controls;
using System.Windows;

namespace System.Windows.Controls
{
    public class SortDirectionLocalizationCollection : DependencyObjectCollection<SortDirectionLocalization>
    {
        public SortDirectionLocalizationCollection()
            : base()
        {
        }
    } // SortDirectionLocalizationCollection class
} // System.Windows.Controls namespace
