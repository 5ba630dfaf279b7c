/*
 * Pairs a ListSortDirection value with an associated string, each stored in a plain field behind a
 * get/set property.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public class SortDirectionLocalization : DependencyObject
    {
        /// <summary>
        /// These are ordinary fields rather than dependency properties, so setting either one
        /// raises no change notification.
        /// </summary>
        private System.ComponentModel.ListSortDirection direction;
        private string localization;

        public System.ComponentModel.ListSortDirection Direction { get { return this.direction; } set { this.direction = value; } }
        public string Localization { get { return this.localization; } set { this.localization = value; } }
    }
}
