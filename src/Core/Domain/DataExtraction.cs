using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DataStorage.Schema;
using DataVectorOperations;
using NServiceKit.Text;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Utilities;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    /// <summary>
    /// Turns measurements into result rows, working each value out from the spectrum and the
    /// settings in the measurement's WorkflowArgs.
    /// </summary>
    public static class MeasurementExtensions
    {
        /// <summary>
        /// Concentration = A260 x factor, A260/A280 and A260/A230, each absorbance less the one at
        /// the baseline wavelength when baseline correction is on, for a 10 mm path.
        /// </summary>
        public static NucleicAcidSpectralData ToNucleicAcidSpectralData(this MeasurementTO measurementTo)
        {
            var args = measurementTo.ReadWorkflowArgs();
            return ToSpectralData(measurementTo, args, Read<bool>(args, "BaselineCorrectionIsChecked"), Read<float>(args, "BaseLineCorrectionWavelength"));
        }

        /// <summary>
        /// As a nucleic acid row, with the analysis correction wavelength as the baseline; each dye's
        /// concentration is its absorbance at the dye's wavelength over its coefficient, and its
        /// share of A260 and A280 is taken out of those.
        /// </summary>
        public static NucleicAcidSpectralData ToMicroArraySpectralData(this MeasurementTO measurementTo)
        {
            var args = measurementTo.ReadWorkflowArgs();
            var dyes = new[] { Read<DyeInfo>(args, "Dye1"), Read<DyeInfo>(args, "Dye2") };
            return ToSpectralData(measurementTo, args, Read<bool>(args, "IsAnalysisCorrectionChecked"), Read<float>(args, "AnalysisCorrectionWavelength"), dyes);
        }

        /// <summary>
        /// Names the row's contaminants after its alerts and takes the deconvolution an alert carries.
        /// </summary>
        public static void ExtractNucleicAcidWibDeconvolution(this NucleicAcidSpectralData spectralData)
        {
            var alerts = spectralData.AlertMetaDataList ?? new List<AlertMetaData>();
            spectralData.Contaminants = string.Join(", ", alerts.Select(a => a.Name).Where(name => !string.IsNullOrEmpty(name)));
            spectralData.DeconvolutionData = alerts.Select(a => a.Deconvolution).LastOrDefault(d => d != null);
        }

        /// <summary>
        /// One result per alert, with the help page it names, if any.
        /// </summary>
        public static List<WibAnalysisResult> ToWibAnalysisResults(this List<AlertMetaData> alerts, string applicationMajorType)
        {
            return (alerts ?? new List<AlertMetaData>()).Select(a => new WibAnalysisResult
            {
                Name = a.Name,
                HelpLevels = string.IsNullOrEmpty(a.Help) ? new List<WibHelpLevel>() : new List<WibHelpLevel> { new WibHelpLevel(a.Name, a.Help) }
            }).ToList();
        }

        public static Dictionary<string, string> ReadWorkflowArgs(this MeasurementTO measurementTo)
        {
            var blob = measurementTo.Blob?.DeserializeDictionaryFromBytes();
            return blob != null && blob.TryGetValue("WorkflowArgs", out var args)
                ? TypeSerializer.DeserializeFromString<Dictionary<string, string>>((string)args) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private static NucleicAcidSpectralData ToSpectralData(MeasurementTO measurementTo, Dictionary<string, string> args, bool isCorrected, double correctionWavelength, params DyeInfo[] dyes)
        {
            var blob = measurementTo.Blob?.DeserializeDictionaryFromBytes();
            var unit = args.TryGetValue("NucleicAcidUnit", out var unitText)
                ? DomainHelper.GetNucleicAcidUnits().FirstOrDefault(u => u.UnitId.ToString() == unitText)
                : null;
            var spectralData = new NucleicAcidSpectralData
            {
                Id = measurementTo.Id,
                SampleName = measurementTo.SampleName,
                IsSample = measurementTo.MeasurementType == "Sample",
                DataVector = measurementTo.Spectrum,
                ConcUnit = unit?.UnitId ?? ConfigurationData.NucleicAcidUnit,
                Species = Read<string>(args, "Species"),
                DynamicColumns = Read<List<string>>(args, "DynamicColumns"),
                AlertMetaDataList = blob != null && blob.TryGetValue("AlertMetaDataList", out var alerts) ? JsonSerializer.Deserialize<List<AlertMetaData>>((string)alerts) : null
            };
            if (!spectralData.IsSample)
            {
                return spectralData;
            }

            var pathLength = Read<int>(args, "CuvettePathLength");
            double Absorbance(double wavelength)
            {
                double absorbance = 0, baseline = 0;
                VectorTools.ExtractElement(measurementTo.Spectrum, wavelength, ref absorbance);
                if (isCorrected)
                {
                    VectorTools.ExtractElement(measurementTo.Spectrum, correctionWavelength, ref baseline);
                }

                return (absorbance - baseline) * 10 / (pathLength > 0 ? pathLength : 10);
            }

            var dyeAbsorbances = dyes.Where(d => d != null).Select(d => (Dye: d, Absorbance: Absorbance(d.Wavelength))).ToList();
            spectralData.A260 = Absorbance(260) - dyeAbsorbances.Sum(d => d.Absorbance * d.Dye.Correction260);
            spectralData.A280 = Absorbance(280) - dyeAbsorbances.Sum(d => d.Absorbance * d.Dye.Correction280);
            spectralData.A230 = Absorbance(230);
            spectralData.Concentration = spectralData.A260 * Read<double>(args, "Factor");
            spectralData.AvgA260280 = spectralData.A280 != 0 ? spectralData.A260 / spectralData.A280 : 0;
            spectralData.AvgA260230 = spectralData.A230 != 0 ? spectralData.A260 / spectralData.A230 : 0;
            spectralData.Dye1 = dyes.FirstOrDefault();
            spectralData.Dye2 = dyes.Skip(1).FirstOrDefault();
            spectralData.Dye1Concentration = DyeConcentration(spectralData.Dye1, Absorbance);
            spectralData.Dye2Concentration = DyeConcentration(spectralData.Dye2, Absorbance);
            return spectralData;
        }

        /// <summary>
        /// Beer-Lambert over 1 cm: A / coefficient gives mol/L, shown in µM (pmol/µL) or mM.
        /// </summary>
        private static double DyeConcentration(DyeInfo dye, System.Func<double, double> absorbance)
        {
            if (dye == null || dye.Coefficient == 0)
            {
                return 0;
            }

            return absorbance(dye.Wavelength) / dye.Coefficient * (dye.Unit == "mM" ? 1e3 : 1e6);
        }

        private static T Read<T>(Dictionary<string, string> args, string key)
        {
            return args.TryGetValue(key, out var value) && value != null ? TypeSerializer.DeserializeFromString<T>(value) : default;
        }
    }
}
