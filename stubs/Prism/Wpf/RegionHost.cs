// WPF part of the Prism stand-in: RegionHost.RegionName on a ContentControl makes it show the active
// view of that region. It cannot run without WPF, so it is checked by reading.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;

namespace Prism.Regions
{
    public static class RegionHost
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionHost), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject host) => (string)host.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject host, string value) => host.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (host is not ContentControl contentControl || e.NewValue is not string regionName)
            {
                return;
            }

            var region = ServiceLocator.Current.GetInstance<IRegionManager>().Regions[regionName];
            PropertyChangedEventHandler showActiveView = (sender, args) => contentControl.Content = region.ActiveView;
            region.PropertyChanged += showActiveView;
            showActiveView(region, null);
        }
    }
}
