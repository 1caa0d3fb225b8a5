/*
 * Copies any sequence into a new ObservableCollection in enumeration order, so bound views can
 * follow later adds and removes.
 */
namespace BelteZo.Extenders
{
    using System.Windows;
    using System.Windows.Media.Animation;

    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;


    public static class EnumerableExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            var result = new ObservableCollection<T>();
            // The sequence is enumerated exactly once.
            foreach (var item in collection)
            {
                result.Add(item);
            }
            return result;
        }
    }
}
