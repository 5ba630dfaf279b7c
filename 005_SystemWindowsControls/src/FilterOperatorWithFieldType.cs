/*
 * Holds a filter operator together with a list of types. The constructor starts TypeList as an
 * empty list, so it is non-null unless the setter later assigns null.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public sealed class FilterOperatorWithFieldType
    {
        #region Fields

        private FilterOperator filterOperatorProperty;
        private List<Type> typeListProperty;

        #endregion

        #region Properties
        public FilterOperator FilterOperator
        {
            get { return this.filterOperatorProperty; }
            set { this.filterOperatorProperty = value; }
        }
        /// <summary>
        /// The setter replaces the list object itself and does not copy into the existing list.
        /// </summary>
        public List<Type> TypeList
        {
            get { return this.typeListProperty; }
            set { this.typeListProperty = value; }
        }
        #endregion

        #region Constructor
        public FilterOperatorWithFieldType()
        {
            typeListProperty = new List<Type>();
        }
        #endregion
    } // FilterOperatorWithFieldType
} // System.Windows.Controls namespace
