using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Pegasus.Client.Core.ViewObjects;

namespace Pegasus.Client.Core.Infrastructure
{
    public static class Extensions
    {
        /// <summary>
        /// The UI thread's context, caught when the first view model is made there; null where
        /// there is none, and then work runs on the calling thread.
        /// </summary>
        internal static SynchronizationContext UiContext { get; set; }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void RunOnUI(Action action)
        {
            var uiContext = UiContext;
            if (uiContext == null || uiContext == SynchronizationContext.Current)
            {
                action();
                return;
            }

            uiContext.Send(_ => action(), null);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static bool IsValidNucleicAcidBaseline(this double wavelength) => wavelength >= 220 && wavelength <= 350;

        public static bool IsValidMicroArrayAnalysisCorrection(this double wavelength) => wavelength >= 220 && wavelength <= 850;

        /// <summary>
        /// True when every filled wavelength row lies in the range of the application major type;
        /// empty rows do not count.
        /// </summary>
        public static bool IsValidWavelengths(this IEnumerable<WavelengthContainer> wavelengths, string applicationMajorType)
        {
            return wavelengths.All(w => w.TbValue == null || IsValidWavelength(w.TbValue.Value, applicationMajorType));
        }

        /// <summary>
        /// The filled wavelengths that lie in the range of the application major type, in row order.
        /// </summary>
        public static List<double> ToValueList(this IEnumerable<WavelengthContainer> wavelengths, string applicationMajorType)
        {
            return wavelengths.Where(w => w.Hz != null && IsValidWavelength(w.Hz.Value, applicationMajorType)).Select(w => (double)w.Hz.Value).ToList();
        }

        private static bool IsValidWavelength(double wavelength, string applicationMajorType)
        {
            return applicationMajorType == "MicroArray" ? wavelength.IsValidMicroArrayAnalysisCorrection() : wavelength.IsValidNucleicAcidBaseline();
        }
    }
}

namespace Pegasus.Client.Core.Infrastructure.Services
{
    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
    }

    public interface IFileDialogService
    {
    }

    /// <summary>
    /// Queues work on the UI thread's context, or runs it at once on that thread or where there is
    /// none.
    /// </summary>
    public class DispatcherService : IDispatcherService
    {
        public void BeginInvoke(Action action)
        {
            var uiContext = Extensions.UiContext;
            if (uiContext == null || uiContext == SynchronizationContext.Current)
            {
                action();
                return;
            }

            uiContext.Post(_ => action(), null);
        }
    }
}
