using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common.WPF
{
    /// <summary> ObservableCollection со вставкой диапазона и сортировкой одним уведомлением </summary>
    public class ObservableCollectionAdv<T> : ObservableCollection<T>
    {
        /// <summary> Вставка элементов начиная с позиции index, с сохранением их порядка </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            CheckReentrancy();
            foreach (var item in collection.ToList())
            {
                Items.Insert(index++, item);
            }

            OnReset();
        }

        /// <summary> Сортировка элементов по возрастанию (сравнение по умолчанию для T) </summary>
        public void Sort()
        {
            CheckReentrancy();
            var sorted = Items.OrderBy(x => x).ToList();
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }

            OnReset();
        }

        private void OnReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
