/*
 * Holds one FilterOperator and its localized text as plain CLR properties on a DependencyObject,
 * with no dependency properties registered.
 */
using System.Windows;
using System.ComponentModel.DataAnnotations;

namespace System.Windows.Controls
{
    /// <summary>
    /// FilterOperatorLocalization class
    /// </summary>
    public class FilterOperatorLocalization : DependencyObject
    {
        private FilterOperator _Operator;
        /// <summary>
        /// Setting this later raises no change notification.
        /// </summary>
        private string _Localization;

        /// <summary>
        /// Filter operator
        /// </summary>
        public FilterOperator Operator { get { return this._Operator; } set { this._Operator = value; } }

        /// <summary>
        /// Localization
        /// </summary>
        public string Localization { get { return _Localization; } set { this._Localization = value; } }
    }
}
