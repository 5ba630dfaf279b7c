/*
 * Holds three settable values, a property path string, a display name string and a Type, each kept
 * in its own private field and returned unchanged by its getter.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;


namespace System.Windows.Controls
{
    /// <summary>
    /// Every setter stores its value as given, with no checks or change notification, so null or
    /// empty values are kept and returned as they are.
    /// </summary>
    public class DomainEntityField : DependencyObject
    {
        private string path;
        public string PropertyPath
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        private string name;
        public string DisplayName
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        private Type type;
        public Type PropertyType
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }
}
