using System;
using System.Windows;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Holds a command as a resource, so that elements built from a template (the per-row delete
    /// button) can bind to a command the control sets once the template exists.
    /// </summary>
    public class DynaCommand : DependencyObject
    {
        /// <summary>
        /// Value DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(ICommand), typeof(DynaCommand), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public ICommand Value
        {
            get { return GetValue(ValueProperty) as ICommand; }
            set { SetValue(ValueProperty, value); }
        }
    }
}
