// Stand-in for Xamarin.Forms.Extended.InfiniteScrolling (not served by any registry): a collection that loads its next page on request, and a ListView behaviour that asks for it when the last row appears.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.Extended
{
    public interface IInfiniteScrollLoader
    {
        bool CanLoadMore { get; }

        bool IsLoadingMore { get; }

        Task LoadMoreAsync();
    }

    public class InfiniteScrollCollection<T> : ObservableCollection<T>, IInfiniteScrollLoader
    {
        bool _isLoadingMore;

        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        public Func<bool> OnCanLoadMore { get; set; }

        public bool CanLoadMore => OnCanLoadMore?.Invoke() ?? true;

        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            private set
            {
                if (_isLoadingMore == value)
                    return;
                _isLoadingMore = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoadingMore)));
            }
        }

        // Appends the page OnLoadMore returns. Whether there is more to load is the caller's check (CanLoadMore).
        public async Task LoadMoreAsync()
        {
            try
            {
                IsLoadingMore = true;
                var items = OnLoadMore == null ? null : await OnLoadMore();
                if (items != null)
                {
                    foreach (var item in items)
                        Add(item);
                }
            }
            finally
            {
                IsLoadingMore = false;
            }
        }
    }

    // Attached to a ListView: when the row of the last item appears (ListView.ItemAppearing, raised by the renderer)
    // and the ItemsSource can load more, it loads the next page. IsLoadingMore reports a load in progress, whoever started it.
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty IsLoadingMoreProperty =
            BindableProperty.Create(nameof(IsLoadingMore), typeof(bool), typeof(InfiniteScrollBehavior), false, BindingMode.OneWayToSource);

        ListView _listView;
        INotifyPropertyChanged _watchedSource;
        bool _loadingFromScroll;

        public bool IsLoadingMore
        {
            get => (bool)GetValue(IsLoadingMoreProperty);
            private set => SetValue(IsLoadingMoreProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            _listView = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListViewBindingContextChanged;
            bindable.PropertyChanged += OnListViewPropertyChanged;
            bindable.ItemAppearing += OnListViewItemAppearing;
            WatchSource(bindable.ItemsSource);
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= OnListViewBindingContextChanged;
            bindable.PropertyChanged -= OnListViewPropertyChanged;
            bindable.ItemAppearing -= OnListViewItemAppearing;
            WatchSource(null);
            _listView = null;
            base.OnDetachingFrom(bindable);
        }

        void OnListViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _listView.BindingContext;
        }

        void OnListViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                WatchSource(_listView.ItemsSource);
        }

        void WatchSource(IEnumerable source)
        {
            if (_watchedSource != null)
                _watchedSource.PropertyChanged -= OnSourcePropertyChanged;
            _watchedSource = source as IInfiniteScrollLoader as INotifyPropertyChanged;
            if (_watchedSource != null)
                _watchedSource.PropertyChanged += OnSourcePropertyChanged;
            UpdateIsLoadingMore();
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IInfiniteScrollLoader.IsLoadingMore))
                UpdateIsLoadingMore();
        }

        void UpdateIsLoadingMore()
        {
            IsLoadingMore = _loadingFromScroll || (_watchedSource as IInfiniteScrollLoader)?.IsLoadingMore == true;
        }

        async void OnListViewItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (IsLoadingMore || !(_listView.ItemsSource is IInfiniteScrollLoader loader))
                return;
            if (!loader.CanLoadMore || !IsLastItem(e.Item))
                return;

            _loadingFromScroll = true;
            UpdateIsLoadingMore();
            try
            {
                await loader.LoadMoreAsync();
            }
            finally
            {
                _loadingFromScroll = false;
                UpdateIsLoadingMore();
            }
        }

        bool IsLastItem(object item)
        {
            if (!(_listView.ItemsSource is IList list))
                return false;
            if (list.Count == 0)
                return true;
            var last = list[list.Count - 1];
            if (_listView.IsGroupingEnabled && last is IList group)
                return group.Count == 0 || Equals(group[group.Count - 1], item);
            return Equals(last, item);
        }
    }
}
