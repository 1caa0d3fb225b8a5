/*
 * A property-change event argument that also carries the object whose property changed, set once
 * by the constructor, so one handler can serve many items.
 */
namespace Renlavio.Phone
{
    public class ItemPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public object Item
        {
            get;
            private set;
        }

        public ItemPropertyChangedEventArgs(object item, string propertyName)
            : base(propertyName)
        {
            this.Item = item;
        }
    }
}
