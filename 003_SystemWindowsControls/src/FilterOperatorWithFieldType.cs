/*
 * Associates a FilterOperator with a list of Type values. The constructor starts TypeList empty so
 * callers can add types directly, but the setter can replace the list, including with null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace System.Windows.Controls
{
    /// <summary>
    /// FilterOperatorWithFieldType class
    /// </summary>
    public sealed class FilterOperatorWithFieldType
    {
        private FilterOperator _FilterOperator;
        private List<Type> _TypeList;

        /// <summary>
        /// Filter operator
        /// </summary>
        public FilterOperator FilterOperator
        {
            get
            {
                return this._FilterOperator;
            }
            set { this._FilterOperator = value; }
        }

        /// <summary>
        /// Type list
        /// </summary>
        public List<Type> TypeList
        {
            get { return this._TypeList; }
            set { this._TypeList = value; }
        }

        /// <summary>
        /// FilterOperatorWithFieldType constructor
        /// </summary>
        public FilterOperatorWithFieldType()
        {
            // A new instance exposes a non-null list until a caller assigns another.
            TypeList = new List<Type>();
        }
    
    }
}
