/*
 * Mirrors an observable collection of models as a collection of view models made by the given
 * factory, with each view model at the same index as its model. The constructor builds view models
 * for the source's current items and then subscribes to the source's changes. Each change event is
 * replayed here by index, so the two lists stay aligned. Dispose ends the subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CORIOmaster.Core.MVVM
{
    /// <summary>
    /// Holds one view model per model of a source collection, in the source's order, and follows
    /// its changes until disposed.
    /// </summary>
    public class ObservableViewModelCollection<TViewModel, TModel> : ObservableCollection<TViewModel>, IDisposable
    {
        private readonly ObservableCollection<TModel> _source;
        private readonly Func<TModel, TViewModel> _viewModelFactory;

        public ObservableViewModelCollection(ObservableCollection<TModel> source, Func<TModel, TViewModel> viewModelFactory)
            : base(source.Select(viewModelFactory))
        {
            _source = source;
            _viewModelFactory = viewModelFactory;
            _source.CollectionChanged += OnSourceCollectionChanged;
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        Insert(e.NewStartingIndex + i, _viewModelFactory((TModel)e.NewItems[i]));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // Each removal shifts later items down one place, so removing the same
                        // index OldItems.Count times drops a run of items: start 2 with 3 old
                        // items removes what were items 2, 3 and 4.
                        RemoveAt(e.OldStartingIndex);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Replace makes a new view model from the new model; the view model that
                        // stood at that index is dropped rather than reused.
                        this[e.NewStartingIndex + i] = _viewModelFactory((TModel)e.NewItems[i]);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset event carries no items, so the list is rebuilt from what the source
                    // holds now.
                    Clear();
                    foreach (var model in _source)
                    {
                        Add(_viewModelFactory(model));
                    }
                    break;
            }
        }

        public void Dispose()
        {
            // Until this runs, the source's event keeps a reference to this collection and keeps
            // changing it.
            _source.CollectionChanged -= OnSourceCollectionChanged;
        }
    }
}
