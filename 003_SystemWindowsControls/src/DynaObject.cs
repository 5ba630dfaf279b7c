using System;
using System.Windows;

namespace System.Windows.Controls
{
    /// <summary>
    /// Holds a value as a resource, so that elements built from a template (the per-row delete
    /// button's tooltip) can bind to a value the control sets once the template exists.
    /// </summary>
    public class DynaObject : DependencyObject
    {
        /// <summary>
        /// Value DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(DynaObject), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
