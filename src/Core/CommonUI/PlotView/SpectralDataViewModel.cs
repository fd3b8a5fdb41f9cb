using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataVectorInterfaces;
using Pegasus.Client.Core.ViewObjects;
using Prism.Mvvm;

namespace Pegasus.Client.Core.CommonUI.PlotView
{
    /// <summary>
    /// The chart of a results grid: PopulateSeries puts the spectra of the selected rows into
    /// Series, which the chart draws.
    /// </summary>
    public class SpectralDataViewModel<T> : BindableBase where T : SpectralDataBase
    {
        public ObservableCollection<T> SpectralDataList { get; } = new ObservableCollection<T>();

        public List<Guid> SelectedSpectralRowIds { get; set; } = new List<Guid>();

        /// <summary>
        /// In overlay mode a new selection is drawn over the spectra already shown.
        /// </summary>
        public bool IsOverlayMode { get; set; }

        public List<DataVector> Series { get; private set; } = new List<DataVector>();

        public void PopulateSeries()
        {
            Series = SpectralDataList.Where(d => d.DataVector != null && SelectedSpectralRowIds.Contains(d.Id)).Select(d => d.DataVector).ToList();
            RaisePropertyChanged(nameof(Series));
        }
    }
}
