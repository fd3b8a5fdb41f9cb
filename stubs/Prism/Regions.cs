// Stand-in for Prism's regions and navigation (Prism is not served by any registry here). A region
// holds the views navigated into it; navigation confirms with and leaves the active view models,
// reuses a view whose view model is still a navigation target, or makes the view registered under
// the name, and hands the parameters to its view model. The WPF host of a region is RegionHost.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters ?? new NavigationParameters();
        }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result, Exception error = null)
        {
            Result = result;
            Error = error;
        }

        public bool? Result { get; }

        public Exception Error { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public class Region : BindableBase
    {
        private readonly Dictionary<object, (string Name, object ViewModel)> _entries = new Dictionary<object, (string, object)>();
        private object _activeView;

        public ObservableCollection<object> Views { get; } = new ObservableCollection<object>();

        /// <summary>
        /// The view last navigated to; a region host shows this one.
        /// </summary>
        public object ActiveView
        {
            get => _activeView;
            set => SetProperty(ref _activeView, value);
        }

        public void RemoveAll()
        {
            Views.Clear();
            _entries.Clear();
            ActiveView = null;
        }

        internal void Add(object view, string name, object viewModel)
        {
            _entries[view] = (name, viewModel);
            Views.Add(view);
        }

        internal string NameOf(object view) => _entries[view].Name;

        /// <summary>
        /// Only one is notified: the view when it is INavigationAware, otherwise its view model;
        /// Prism calls the navigation methods on both the view and its DataContext.
        /// </summary>
        internal INavigationAware TargetOf(object view) => (view as INavigationAware) ?? (_entries[view].ViewModel as INavigationAware);
    }

    public class RegionCollection
    {
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        /// <summary>
        /// A region comes into being the first time it is asked for, as when its host is loaded.
        /// </summary>
        public Region this[string regionName]
        {
            get
            {
                lock (_regions)
                {
                    if (!_regions.TryGetValue(regionName, out var region))
                    {
                        region = new Region();
                        _regions.Add(regionName, region);
                    }

                    return region;
                }
            }
        }
    }

    public interface IRegionManager
    {
        RegionCollection Regions { get; }

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        private readonly IContainerProvider _container;

        public RegionManager(IContainerProvider container)
        {
            _container = container;
        }

        public RegionCollection Regions { get; } = new RegionCollection();

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var region = Regions[regionName];
            var context = new NavigationContext(navigationParameters);
            try
            {
                var active = region.ActiveView == null ? null : region.TargetOf(region.ActiveView);
                // A confirmation that does not call its callback before ConfirmNavigationRequest
                // returns leaves confirmed true and navigation goes on, while Prism goes on only
                // once the callback is called.
                var confirmed = true;
                (active as IConfirmNavigationRequest)?.ConfirmNavigationRequest(context, canNavigate => confirmed = canNavigate);
                if (!confirmed)
                {
                    navigationCallback?.Invoke(new NavigationResult(false));
                    return;
                }

                active?.OnNavigatedFrom(context);
                var view = region.Views.FirstOrDefault(v => region.NameOf(v) == source && region.TargetOf(v)?.IsNavigationTarget(context) == true);
                if (view == null)
                {
                    var viewModel = _container.Resolve(_container.GetViewModelType(source));
                    view = _container.CreateView(source, viewModel);
                    region.Add(view, source, viewModel);
                }

                region.ActiveView = view;
                region.TargetOf(view)?.OnNavigatedTo(context);
                navigationCallback?.Invoke(new NavigationResult(true));
            }
            catch (Exception e)
            {
                navigationCallback?.Invoke(new NavigationResult(false, e));
            }
        }
    }
}
