/*
 * Defines printed reports and writes one as tab-separated text. Callers set the absorbance
 * wavelengths before viewing, because each wavelength adds an A<wavelength> column to the header
 * and to every row. ViewReportTemplate converts each measurement to a row, picking microarray or
 * nucleic acid extraction by its AppType. It writes a timestamped file in the folder and logs its
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataVectorOperations;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Client.Core.CommonUI.Report
{
    /// <summary>
    /// A printed report of measurements; the host registers one under each application's searchable
    /// name, and one under "MicroArray".
    /// </summary>
    public interface IReportTemplate
    {
        void SetAbsorbanceWavelengths(List<int> wavelengths);

        void ViewReportTemplate(List<MeasurementTO> measurements);
    }

    /// <summary>
    /// Writes the report as a text file in its folder, one line per measurement, in the unit kept
    /// with the newest one, and logs the file's path.
    /// </summary>
    public class TextReportTemplate : IReportTemplate
    {
        private readonly string _folder;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts empty, so a report made before any wavelengths are set has only the five fixed
        /// columns.
        /// </summary>
        private List<int> _wavelengths = new List<int>();

        public TextReportTemplate(string folder, ILogger logger)
        {
            _folder = folder;
            _logger = logger;
        }

        public void SetAbsorbanceWavelengths(List<int> wavelengths)
        {
            _wavelengths = wavelengths;
        }

        public void ViewReportTemplate(List<MeasurementTO> measurements)
        {
            // First() throws on an empty list, so callers pass at least one measurement.
            var lines = new List<string>
            {
                $"{measurements.First().AppTypeSearchable} report, {DateTime.Now:yyyy-MM-dd HH:mm:ss}",
                string.Join("\t", new[] { "Sample", "Concentration", "A260/A280", "A260/A230", "Dyes" }.Concat(_wavelengths.Select(w => $"A{w}")))
            };
            // A substring test: any AppType containing "MicroArray" goes through dye extraction.
            var rows = measurements.Select(m => m.AppType.Contains("MicroArray") ? m.ToMicroArraySpectralData() : m.ToNucleicAcidSpectralData()).ToList();
            foreach (var row in rows)
            {
                // The screen keeps its unit with the newest measurement.
                row.ConcUnit = rows.Last().ConcUnit;
                // Only the dyes that are set appear; with Dye1 set and Dye2 null the cell holds
                // one "Name 1.23 Unit" entry.
                var dyes = new[] { (row.Dye1, row.Dye1Concentration), (row.Dye2, row.Dye2Concentration) }
                    .Where(d => d.Item1 != null)
                    .Select(d => $"{d.Item1.Name} {d.Item2:F2} {d.Item1.Unit}");
                var absorbances = _wavelengths.Select(w =>
                {
                    double absorbance = 0;
                    // A wavelength outside the spectrum gives "-", so the row keeps one cell per
                    // header column; for wavelengths [260, 280] two cells are added.
                    return VectorTools.ExtractElement(row.DataVector, w, ref absorbance) ? absorbance.ToString("F3") : "-";
                });
                // Cell order must match the header: the five fixed cells, then the absorbances.
                lines.Add(string.Join("\t", new[]
                {
                    row.SampleName,
                    $"{row.AvgConc:F3} {DomainHelper.GetNucleicAcidUnitById(row.ConcUnit).UnitName}",
                    row.AvgA260280.ToString("F2"),
                    row.AvgA260230.ToString("F2"),
                    string.Join(", ", dyes)
                }.Concat(absorbances)));
            }

            Directory.CreateDirectory(_folder);
            // Milliseconds in the name keep two reports written in the same second from
            // overwriting each other.
            var path = Path.Combine(_folder, $"report-{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
            File.WriteAllLines(path, lines);
            _logger.LogInformation("The report was written to {Path}", path);
        }
    }
}
