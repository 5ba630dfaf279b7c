/*
 * Delegate type whose handlers take a sender and plain EventArgs and return a bool.
 */
namespace System.Windows.Controls.Data
{
    public delegate bool CanCancelEventHandler(object sender, EventArgs e);
}
