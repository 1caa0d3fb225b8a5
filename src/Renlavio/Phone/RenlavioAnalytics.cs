/*
 * Pairs an interface exposing one item property-change event with the delegate that handlers of
 * that event must match.
 */
using Microsoft.Phone.Info;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Markup;

namespace Renlavio.Phone
{
    public interface INotifyItemPropertyChanged
    {
        event ItemPropertyChangedEventHandler ItemPropertyChanged;
    }

    public delegate void ItemPropertyChangedEventHandler(object sender,
        ItemPropertyChangedEventArgs e);
}
