/*
 * Pairs a sort direction with a string, kept in plain fields rather than dependency properties.
 */
using System.Windows;
using System.ComponentModel;

namespace System.Windows.Controls
{
    public class SortDirectionLocalization : DependencyObject
    {
        /// <summary>
        /// Defaults to Ascending, the enum's zero value.
        /// </summary>
        private ListSortDirection direction;

        public ListSortDirection Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        /// <summary>
        /// Null until set, and the setter does no checking.
        /// </summary>
        private string localization;

        public string Localization
        {
            get { return this.localization; }
            set { this.localization = value; }
        }
    }
}
