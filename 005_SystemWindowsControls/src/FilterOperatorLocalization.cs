/*
 * Pairs a filter operator with its display text. Utilities searches these entries in order, the
 * first match wins, and text is compared without regard to case.
 */
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public class FilterOperatorLocalization : DependencyObject
    {
        #region Fields
        private FilterOperator filterOperatorProperty;
        private string localizationProperty;
        #endregion

        #region Properties

        public FilterOperator Operator
        {
            get { return filterOperatorProperty; }
            set { filterOperatorProperty = value; }
        }

        public string Localization
        {
            get { return localizationProperty; }
            set { localizationProperty = value; }
        }

        #endregion
    } // FilterOperatorLocalization
} // System.Windows.Controls namespace
