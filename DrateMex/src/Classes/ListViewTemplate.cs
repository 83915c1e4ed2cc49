using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DrateMex.Classes
{
    public class ListViewTemplate
    {
        #region Properties

        public string Name { get; set; }
        public string Description { get; set; }
        public string OrderNumber { get; set; }

        #endregion
    }

    public class ObservableCollectionFast<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ObservableCollection class. 
        /// </summary>
        public ObservableCollectionFast() { }

        /// <summary>
        /// Initializes a new instance of the ObservableCollection class that contains
        /// elements copied from the specified collection.
        /// </summary>
        /// <param name="collection">collection: The collection from which the elements are copied.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The collection parameter cannot be null.
        /// </exception>
        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObservableCollection class
        /// that contains elements copied from the specified list
        /// </summary>
        /// <param name="list">list: The list from which the elements are copied.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The list parameter cannot be null.
        /// </exception>
        public ObservableCollectionFast(List<T> list) : base(list)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableCollection(Of T).
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Clears the current collection and replaces it with the specified item.
        /// </summary>
        public void Reset(IEnumerable<T> range)
        {
            this.Items.Clear();
            AddRange(range);
        }

        #endregion
    }
}
