/*
 * Builds its visual tree in code, with a groups panel and a letters grid stacked in one Grid and
 * only one of them visible at a time. Setting ItemsSource, or a CollectionChanged from the source,
 * runs Regroup, which sorts the items, files them under the 27 letters, updates each letter's
 * Count and HasItems, and rebuilds a header and ListBox per non-empty letter. A tap in any group
 * list sets SelectedItem, whose callback raises SelectedItemChanged.
 */
namespace Renlavio.Phone
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Lists its ItemsSource sorted with StringWithIndexComparer and grouped by first letter, with
    /// digits and other signs under '#'. Tapping a group header shows the letters grid; tapping a
    /// letter, or HideLettersGrid, hides it. The groups are rebuilt when the source collection
    /// changes.
    /// </summary>
    public class JumpList : UserControl
    {
        /// <summary>
        /// Each character becomes one JumpListLetter in this order, and its Text is compared with
        /// what LetterOf returns, so '#' must match LetterOf's fallback.
        /// </summary>
        private const string Letters = "#abcdefghijklmnopqrstuvwxyz";

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(JumpList), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(JumpList), new PropertyMetadata(null, OnSelectedItemChanged));

        private readonly StackPanel groupsPanel = new StackPanel();
        private readonly Grid lettersGrid = new Grid();

        public JumpList()
        {
            this.LetterItems = Letters.Select(c => new JumpListLetter { Text = c.ToString() }).ToList();
            foreach (JumpListLetter letter in this.LetterItems)
            {
                // Letter buttons start disabled, so none can be tapped until Regroup enables those
                // whose letter has items.
                Button button = new Button { Content = letter.Text, Tag = letter, IsEnabled = false };
                button.Click += this.LetterButton_Click;
                this.lettersGrid.Children.Add(button);
            }
            this.lettersGrid.Visibility = Visibility.Collapsed;

            // Both panels sit in the same cell of a Grid with no rows, so they overlap, and the
            // Visibility pair set in ShowLettersGrid and HideLettersGrid decides which one is
            // seen.
            Grid layout = new Grid();
            layout.Children.Add(this.groupsPanel);
            layout.Children.Add(this.lettersGrid);
            this.Content = layout;
        }

        public event EventHandler SelectedItemChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// One entry per letter of the letters grid, '#' first.
        /// </summary>
        public IList<JumpListLetter> LetterItems { get; private set; }

        public bool LettersGridIsVisible
        {
            get { return this.lettersGrid.Visibility == Visibility.Visible; }
        }

        public void HideLettersGrid()
        {
            this.lettersGrid.Visibility = Visibility.Collapsed;
            this.groupsPanel.Visibility = Visibility.Visible;
        }

        private void ShowLettersGrid()
        {
            this.groupsPanel.Visibility = Visibility.Collapsed;
            this.lettersGrid.Visibility = Visibility.Visible;
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            JumpList jumpList = (JumpList)d;
            // The previous source is unhooked before the new one is hooked, so only the current
            // collection triggers Regroup. A source that does not implement
            // INotifyCollectionChanged, such as an array, is grouped once here and again only when
            // ItemsSource is set anew.
            INotifyCollectionChanged oldSource = e.OldValue as INotifyCollectionChanged;
            if (oldSource != null)
            {
                oldSource.CollectionChanged -= jumpList.ItemsSource_CollectionChanged;
            }
            INotifyCollectionChanged newSource = e.NewValue as INotifyCollectionChanged;
            if (newSource != null)
            {
                newSource.CollectionChanged += jumpList.ItemsSource_CollectionChanged;
            }
            jumpList.Regroup();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            JumpList jumpList = (JumpList)d;
            if (jumpList.SelectedItemChanged != null)
            {
                jumpList.SelectedItemChanged(jumpList, EventArgs.Empty);
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Regroup();
        }

        /// <summary>
        /// The letter a text is listed under: its first letter in lower case, or '#'.
        /// </summary>
        private static string LetterOf(object item)
        {
            // For example, "Zelda" gives "z", while "3D" and "_start" give "#". A null item or an
            // empty string also gives "#".
            string text = item == null ? string.Empty : item.ToString();
            char first = text.Length > 0 ? char.ToLowerInvariant(text[0]) : '#';
            return first >= 'a' && first <= 'z' ? first.ToString() : "#";
        }

        /// <summary>
        /// Rebuilds the groups: a header button and a list for each letter that has items.
        /// </summary>
        private void Regroup()
        {
            this.groupsPanel.Children.Clear();
            // A null ItemsSource gives an empty list, so every letter ends with Count 0. The sort
            // runs once, and Where keeps that order, so each group comes out sorted.
            List<object> items = this.ItemsSource == null ? new List<object>() : this.ItemsSource.Cast<object>().OrderBy(i => i, new StringWithIndexComparer()).ToList();

            foreach (JumpListLetter letter in this.LetterItems)
            {
                // This makes one pass over all items per letter, 27 in total. Count and HasItems
                // are written even for empty letters, so a letter that lost its last item is
                // reset.
                List<object> group = items.Where(i => LetterOf(i) == letter.Text).ToList();
                letter.Count = group.Count;
                letter.HasItems = group.Count > 0;
                if (group.Count == 0)
                {
                    continue;
                }

                Button header = new Button { Content = letter.Text, Tag = letter };
                header.Click += this.GroupHeader_Click;
                // Each group has its own ListBox, and GroupList_SelectionChanged merges their
                // selections into the control's single SelectedItem.
                ListBox list = new ListBox { ItemsSource = group };
                list.SelectionChanged += this.GroupList_SelectionChanged;
                this.groupsPanel.Children.Add(header);
                this.groupsPanel.Children.Add(list);
            }

            // Buttons are matched to their letters through Tag, not through their position.
            foreach (Button button in this.lettersGrid.Children.OfType<Button>())
            {
                button.IsEnabled = ((JumpListLetter)button.Tag).HasItems;
            }
        }

        private void GroupHeader_Click(object sender, RoutedEventArgs e)
        {
            this.ShowLettersGrid();
        }

        /// <summary>
        /// Every enabled letter has the same effect: the grid is hidden and the groups panel is
        /// shown again.
        /// </summary>
        private void LetterButton_Click(object sender, RoutedEventArgs e)
        {
            this.HideLettersGrid();
        }

        /// <summary>
        /// A tapped item becomes the SelectedItem; the group's own selection is cleared so the same
        /// item can be tapped again.
        /// </summary>
        private void GroupList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting the list's SelectedItem to null raises SelectionChanged again with no added
            // items, and this check makes that nested call do nothing.
            if (e.AddedItems.Count > 0)
            {
                ((ListBox)sender).SelectedItem = null;
                this.SelectedItem = e.AddedItems[0];
            }
        }
    }
}
