using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataVectorInterfaces;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.NucleicAcid;
using Pegasus.Common.Constants;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Pegasus.Example
{
    /// <summary>
    /// Opens a measure screen, presses Blank and Measure with spectra read from files, and prints the
    /// rows. Options: --baseline NM, --wavelengths NM,NM, --unit NgPerUl|UgPerUl|UgPerMl,
    /// --setup Name=Value (answers the setup dialog; repeat for each value), --dyes FILE,
    /// --print, --review, --settings FOLDER.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var setup = new List<string[]>();
            var positional = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                // These two flags take no value; they are stored with an empty string so that
                // ContainsKey finds them later.
                if (args[i] is "--print" or "--review")
                {
                    options[args[i]] = "";
                }
                else if (args[i] == "--setup")
                {
                    // The limit of 2 keeps every further '=' in the value: "--setup Name=a=b"
                    // gives ["Name", "a=b"]. The value argument is consumed by ++i.
                    setup.Add(args[++i].Split('=', 2));
                }
                else if (args[i].StartsWith("--"))
                {
                    // Any other option takes the next argument as its value; giving an option
                    // twice keeps the last value.
                    options[args[i]] = args[++i];
                }
                else
                {
                    positional.Add(args[i]);
                }
            }

            // At least an application type and a blank file are needed; sample files are optional.
            if (positional.Count < 2)
            {
                Console.WriteLine("usage: example APPLICATION_TYPE BLANK.csv SAMPLE.csv... [options]");
                return 1;
            }

            using var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Information));
            var host = new Host(options.GetValueOrDefault("--settings", Path.Combine(Path.GetTempPath(), "nucleic-acid-example")), loggerFactory);
            // Dialogs that the dialog service opens are shown in this window, so the setup dialog
            // gets the --setup answers instead of a user.
            host.Container.RegisterInstance<IDialogWindow>(new ScriptedDialogWindow(setup));
            if (options.TryGetValue("--dyes", out var dyeFile))
            {
                host.DataEngine.Dyes.AddRange(File.ReadLines(dyeFile).Where(l => !l.StartsWith("#")).Select(ReadDye));
            }

            // Host.Open takes the microarray view model only for the exact text "Microarray"; any
            // other type, such as "dsDNA", takes the nucleic acid one.
            var viewModel = host.Open(positional[0]);
            Console.WriteLine($"{viewModel.HeaderViewModel.ExperimentName}: factor {viewModel.Factor}, baseline {viewModel.IsBaselineCorrectionChecked} at {viewModel.BaselineCorrectionWavelength} nm");
            if (options.TryGetValue("--baseline", out var baseline))
            {
                // Invariant culture makes "260.5" parse with a dot whatever the machine's locale.
                viewModel.BaselineCorrectionWavelength = float.Parse(baseline, CultureInfo.InvariantCulture);
            }

            // The last entry of Wavelengths serves as the input box: each value is typed into it
            // and then added. For example, "--wavelengths 230,340" adds two wavelengths.
            foreach (var wavelength in options.GetValueOrDefault("--wavelengths", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                viewModel.Wavelengths.Last().TbValue = int.Parse(wavelength);
                viewModel.AddNewWavelengthCommand.Execute();
            }

            // The setup dialog opens only when answers were given. Pressing Setup is what makes
            // ScriptedDialogWindow.ShowDialog run.
            if (setup.Count > 0)
            {
                viewModel.HeaderViewModel.SetupCommand.Execute();
            }

            // The first path after the application type is the blank, and the rest are samples.
            // Each spectrum is queued before its command, so the engine has data when the command
            // is sent. A later argument equal to the blank's path is also sent as a blank, because
            // the comparison is by path text.
            foreach (var file in positional.Skip(1))
            {
                host.MeasureEngine.QueueSpectrum(ReadSpectrum(file));
                var command = file == positional[1] ? viewModel.HeaderViewModel.BlankCommand : viewModel.HeaderViewModel.MeasureCommand;
                // Measure refuses until a blank has moved InstrumentMeasureStatus off None, and
                // both commands refuse while IsPageAvailable is false.
                if (command.CanExecute())
                {
                    command.Execute();
                }
                else
                {
                    Console.WriteLine($"{(file == positional[1] ? "Blank" : "Measure")} refused");
                }
            }

            if (options.TryGetValue("--unit", out var unit))
            {
                // The unit is chosen by its enum name, with case counted: "UgPerMl" matches and
                // "ugperml" throws.
                viewModel.SelectedUnit = DomainHelper.GetNucleicAcidUnitById(Enum.Parse<NucleicAcidUnitsEnum>(unit));
            }

            PrintRows(viewModel);
            if (options.ContainsKey("--print"))
            {
                viewModel.HeaderViewModel.PrintCommand.Execute();
            }

            if (options.ContainsKey("--review"))
            {
                // Review copies the processor's measurements before OnNavigatedFrom clears them,
                // then navigates back in with them. This makes the view model build a history
                // processor in place of the live one.
                host.Review(viewModel);
                Console.WriteLine("Review:");
                PrintRows(viewModel);
                if (options.ContainsKey("--print"))
                {
                    viewModel.HeaderViewModel.PrintCommand.Execute();
                }
            }

            // Leaving the screen saves the setup, unsubscribes the processor and clears the run.
            viewModel.OnNavigatedFrom(new Prism.Regions.NavigationContext(null));
            return 0;
        }

        private static void PrintRows(NucleicAcidMeasureViewModel viewModel)
        {
            // Only sample rows are printed; blank rows are skipped by IsSample.
            var unit = viewModel.SelectedUnit.UnitName;
            Console.WriteLine($"Wavelengths: {string.Join(", ", viewModel.WavelengthValues)}");
            foreach (var row in viewModel.SpectralDataList.Where(r => r.IsSample))
            {
                // Dye1 and Dye2 are listed only when set, so a row without dyes prints nothing
                // between its ratios and its absorbances.
                var dyes = string.Concat(new[] { (row.Dye1, row.Dye1Concentration), (row.Dye2, row.Dye2Concentration) }
                    .Where(d => d.Item1 != null).Select(d => $"  {d.Item1.Name} {d.Item2:F3} {d.Item1.Unit}"));
                // An absorbance with no value prints as "-" so the columns still line up with
                // Wavelengths.
                var absorbances = string.Join(" ", row.NucleicAcidAbsorbances.Select(a => a?.ToString("F3", CultureInfo.InvariantCulture) ?? "-"));
                Console.WriteLine(FormattableString.Invariant(
                    $"{row.SampleName}: {row.AvgConc:F3} {unit}  A260/A280 {row.AvgA260280:F3}  A260/A230 {row.AvgA260230:F3}{dyes}  absorbances [{absorbances}]"));
            }
        }

        /// <summary>
        /// One "wavelength,absorbance" pair a line, in ascending wavelength order; lines starting
        /// with # are comments.
        /// </summary>
        private static DataVector ReadSpectrum(string file)
        {
            // Blank lines and # lines are dropped. Each remaining line is split on commas, and
            // only the first two numbers are used: wavelength, then absorbance.
            var points = File.ReadLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
            return new DataVector(points.Select(p => p[0]).ToArray(), points.Select(p => p[1]).ToArray());
        }

        /// <summary>
        /// Id,Name,Coefficient,Wavelength,Correction260,Correction280,IsDefault,Sequence
        /// </summary>
        private static Dye ReadDye(string line)
        {
            var v = line.Split(',');
            // Parses field i with invariant culture, so decimals use a dot.
            double Number(int i) => double.Parse(v[i], CultureInfo.InvariantCulture);
            return new Dye { Id = int.Parse(v[0]), Name = v[1], Coefficient = Number(2), WaveLength = Number(3), Correction260 = Number(4), Correction280 = Number(5), IsDefault = bool.Parse(v[6]), Sequence = int.Parse(v[7]) };
        }

        /// <summary>
        /// Stands where the dialog window would: it answers the dialog as a user would, setting each
        /// --setup value (a choice by its Name from the dialog's lists) and pressing OK.
        /// </summary>
        private class ScriptedDialogWindow : IDialogWindow
        {
            /// <summary>
            /// The same list Main fills from --setup, held by reference; each entry is [Name] or
            /// [Name, Value].
            /// </summary>
            private readonly List<string[]> _answers;

            public ScriptedDialogWindow(List<string[]> answers)
            {
                _answers = answers;
            }

            public object Content { get; set; }

            public object DataContext { get; set; }

            public string Title { get; set; }

            /// <summary>
            /// Nothing to close, because ShowDialog answers at once and never shows a window.
            /// </summary>
            public void Close()
            {
            }

            /// <summary>
            /// Runs with DataContext already set to the dialog's view model, and works by
            /// reflection.
            /// </summary>
            public bool? ShowDialog()
            {
                foreach (var answer in _answers)
                {
                    // An answer whose Name is not a property of the view model is skipped.
                    var property = DataContext.GetType().GetProperty(answer[0]);
                    if (property == null)
                    {
                        continue;
                    }

                    // Looks through every non-string collection the view model exposes for an item
                    // that fits the property's type and whose Name is the answer's value. Strings
                    // are excluded so their characters are not searched.
                    var choice = DataContext.GetType().GetProperties().Select(p => p.GetValue(DataContext)).OfType<IEnumerable>().Where(l => l is not string)
                        .SelectMany(l => l.Cast<object>()).FirstOrDefault(i => property.PropertyType.IsInstanceOfType(i) && (string)i.GetType().GetProperty("Name")?.GetValue(i) == answer[1]);
                    // With no matching item, the text is converted to the property's type; for
                    // example, "50" becomes 50.0 for a double property.
                    property.SetValue(DataContext, choice ?? Convert.ChangeType(answer[1], property.PropertyType, CultureInfo.InvariantCulture));
                }

                ((DelegateCommand<string>)DataContext.GetType().GetProperty("CloseDialogCommand").GetValue(DataContext)).Execute("true");
                // The dialog always reports true, after the view model's own close command has run
                // with "true".
                return true;
            }
        }
    }
}
