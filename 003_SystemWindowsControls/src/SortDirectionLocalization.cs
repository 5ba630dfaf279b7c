/*
 * Pairs a ListSortDirection with a string, kept in plain fields behind read/write properties that
 * neither validate nor raise change notifications.
 */
using System.ComponentModel;

namespace System.Windows.Controls
{
    public class SortDirectionLocalization:DependencyObject
    {
        private ListSortDirection direction;
        public ListSortDirection Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }

        private string localization;
        public string Localization
        {
            get
            {
                return this.localization;
            }
            set
            {
                this.localization = value;
            }
        }

        /// <summary>
        /// Fields start at their defaults: Ascending (the enum's zero value) and a null string.
        /// </summary>
        public SortDirectionLocalization() { }
    }
}
