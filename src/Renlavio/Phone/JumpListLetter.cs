/*
 * Bindable entry for one letter of a jump list, with its text, an item count and whether it has
 * items.
 */
namespace Renlavio.Phone
{
    using System.ComponentModel;

    public class JumpListLetter : INotifyPropertyChanged
    {
        private bool hasItems;

        public string Text { get; set; }

        public bool HasItems
        {
            get
            {
                return this.hasItems;
            }
            set
            {
                // Notifies only on a real change; Text and Count are plain properties and raise no
                // PropertyChanged.
                if (this.hasItems != value)
                {

                    this.hasItems = value;
                    this.RaisePropertyChanged("HasItems");
                }
            }
        }

        public int Count { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
