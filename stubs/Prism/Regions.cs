// Stand-in for Prism.Regions (Prism is not served by the registry): a region is a ContentControl
// named by RegionManager.RegionName; RequestNavigate has finished when it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public void Add(string key, object value) => _parameters.Add(key, value);

        public object this[string key] => _parameters.TryGetValue(key, out var value) ? value : null;
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters;
        }

        public NavigationParameters Parameters { get; }
    }

    public interface IRegion
    {
        void RemoveAll();
    }

    public interface IRegionManager
    {
        IDictionary<string, IRegion> Regions { get; }

        void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters = null);
    }

    internal class Region : IRegion
    {
        private readonly ContentControl _host;
        private readonly List<object> _views = new List<object>();

        public Region(ContentControl host)
        {
            _host = host;
        }

        public void RemoveAll()
        {
            _views.Clear();
            _host.Content = null;
        }

        public void Navigate(IContainerExtension container, string viewName, NavigationContext context)
        {
            var view = _views.FirstOrDefault(v => v.GetType().Name == viewName
                                                  && NavigationAware(v).All(a => a.IsNavigationTarget(context)));
            if (view == null)
            {
                view = container.Resolve(typeof(object), viewName);
                _views.Add(view);
            }
            if (_host.Content != null)
            {
                foreach (var aware in NavigationAware(_host.Content)) aware.OnNavigatedFrom(context);
            }
            _host.Content = view;
            foreach (var aware in NavigationAware(view)) aware.OnNavigatedTo(context);
        }

        private static IEnumerable<INavigationAware> NavigationAware(object view)
            => new[] { view, (view as FrameworkElement)?.DataContext }.OfType<INavigationAware>();
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionChanged));

        /// <summary>The manager of regions whose element names none; the application sets it.</summary>
        internal static IRegionManager DefaultRegionManager { get; set; }

        private readonly IContainerExtension _container;

        public RegionManager(IContainerExtension container)
        {
            _container = container;
        }

        public IDictionary<string, IRegion> Regions { get; } = new Dictionary<string, IRegion>();

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters = null)
        {
            // An unknown region name throws KeyNotFoundException from the dictionary, while Prism
            // reports the failure through the navigation callback.
            var region = (Region)Regions[regionName];
            // The whole original string of the URI names the view, so any query part is not split
            // off into parameters as Prism does.
            region.Navigate(_container, source.OriginalString, new NavigationContext(navigationParameters ?? new NavigationParameters()));
        }

        private static void OnRegionChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var name = GetRegionName(element);
            var manager = (IRegionManager)element.GetValue(RegionManagerProperty) ?? DefaultRegionManager;
            if (name != null && manager != null && element is ContentControl host)
            {
                // A later element with the same name silently replaces the earlier region, while
                // Prism's region collection throws on a duplicate name.
                manager.Regions[name] = new Region(host);
            }
        }
    }
}
