using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataVectorInterfaces;
using Microsoft.Extensions.Logging.Abstractions;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Example;
using Prism.Services.Dialogs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pegasus.Tests
{
    /// <summary>
    /// A host as the example sets it up, in a folder of its own; the stored settings are put back
    /// afterwards.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        private readonly Dictionary<PropertyInfo, object> _settings = typeof(ConfigurationData).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(p => p, p => p.GetValue(null));

        private readonly float _customFactor = GlobalSettings.CustomFactor;

        protected HostTest()
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            Host = new Host(Folder, NullLoggerFactory.Instance);
        }

        protected string Folder { get; }

        protected Host Host { get; }

        /// <summary>
        /// A spectrum through the given (wavelength, absorbance) points, flat at 0.1 from 350 nm on.
        /// </summary>
        protected static DataVector Spectrum(double a230, double a260, double a280, double a340 = 0.1)
        {
            return new DataVector(new double[] { 220, 230, 260, 280, 340, 350, 900 }, new[] { a230, a230, a260, a280, a340, 0.1, 0.1 });
        }

        /// <summary>
        /// Opens the screen and presses Blank, then Measure once for each sample spectrum.
        /// </summary>
        protected NucleicAcidMeasureViewModel Measure(string applicationType, params DataVector[] samples)
        {
            var viewModel = Host.Open(applicationType);
            Press(viewModel, Spectrum(0, 0, 0, 0), true);
            foreach (var sample in samples)
            {
                Press(viewModel, sample, false);
            }

            return viewModel;
        }

        protected void Press(NucleicAcidMeasureViewModel viewModel, DataVector spectrum, bool blank)
        {
            Host.MeasureEngine.QueueSpectrum(spectrum);
            var command = blank ? viewModel.HeaderViewModel.BlankCommand : viewModel.HeaderViewModel.MeasureCommand;
            Assert.True(command.CanExecute());
            command.Execute();
        }

        /// <summary>
        /// Stands where the dialog window would, so the test acts in each dialog as a user.
        /// </summary>
        protected void ShowDialogs<TViewModel>(Action<TViewModel> user)
        {
            Host.Container.RegisterInstance<IDialogWindow>(new UserWindow(viewModel => user((TViewModel)viewModel)));
        }

        private class UserWindow : IDialogWindow
        {
            private readonly Action<object> _user;

            public UserWindow(Action<object> user)
            {
                _user = user;
            }

            public object Content { get; set; }

            public object DataContext { get; set; }

            public string Title { get; set; }

            public void Close()
            {
            }

            public bool? ShowDialog()
            {
                _user(DataContext);
                return true;
            }
        }

        public void Dispose()
        {
            foreach (var setting in _settings)
            {
                setting.Key.SetValue(null, setting.Value);
            }

            GlobalSettings.CustomFactor = _customFactor;
            Directory.Delete(Folder, true);
        }
    }
}
