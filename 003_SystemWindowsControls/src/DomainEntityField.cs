/*
 * Holds descriptive data for one field: a property path, a display name, a property type and an
 * order number, each kept in a plain backing field. It derives from DependencyObject but registers
 * no dependency properties, so changes raise no property notifications.
 */
using System;
using System.Windows;

namespace System.Windows.Controls
{
    public class DomainEntityField : DependencyObject
    {
        private String m_fieldPropertyPath;
        private String m_fieldDisplayName;
        private Type m_fieldPropertyType;
        private int m_orderID;

        public string PropertyPath
        {
            get { return m_fieldPropertyPath; }
            set { m_fieldPropertyPath = value; }
        }
        public string DisplayName
        {
            get { return m_fieldDisplayName; }
            set { m_fieldDisplayName = value; }
        }
        public Type PropertyType
        {
            get { return m_fieldPropertyType; }
            set { m_fieldPropertyType = value; }
        }
        /// <summary>
        /// Any int is accepted, duplicates included; nothing here sorts or checks it.
        /// </summary>
        public int OrderId
        {
            get { return m_orderID; }
            set { m_orderID = value; }
        }
    }
}
