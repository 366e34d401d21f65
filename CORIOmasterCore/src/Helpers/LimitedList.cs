/*
 * Keeps the five most recently added distinct items, newest first: adding an item again moves it
 * to the front, and adding a sixth drops the oldest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CORIOmaster.Core.Helpers
{
    public class LimitedList<T> : ObservableCollection<T>
    {
        public new void Add(T obj)
        {
            if(this.Contains(obj))
            {
                this.Remove(obj);
            }
            this.Insert(0, obj);
            if (this.Count > 5)
            {
                this.RemoveAt(this.Count-1);
            }
        }
    }
}
