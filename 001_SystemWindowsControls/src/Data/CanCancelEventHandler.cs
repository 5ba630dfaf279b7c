/*
 * Defines a handler signature that takes a sender and event data and returns a bool.
 */
using System;

namespace System.Windows.Controls.Data
{
    public delegate bool CanCancelEventHandler(object sender, EventArgs e);
}
