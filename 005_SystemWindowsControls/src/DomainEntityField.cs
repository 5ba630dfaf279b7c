using System;
using System.Windows;

namespace System.Windows.Controls
{
    /// <summary>
    /// Class that associates a domain entity PropertyPath with a DisplayName token.
    /// </summary>
    public class DomainEntityField : DependencyObject
    {
        /// <summary>
        /// Gets or sets the DomainEntity property path.
        /// </summary>
        /// <value>The DomainEntity property path.</value>
        public string PropertyPath { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the property type.
        /// </summary>
        /// <value>The property type.</value>
        public Type PropertyType { get; set; }
    }
}
