using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// One finished blank or sample. Blob holds the measurement's entries, among them
    /// "WorkflowArgs": the settings it was measured with, as TypeSerializer text of a
    /// Dictionary&lt;string, string&gt;.
    /// </summary>
    public class MeasurementTO
    {
        public Guid Id { get; set; }

        public string SampleName { get; set; }

        /// <summary>
        /// "Blank" or "Sample".
        /// </summary>
        public string MeasurementType { get; set; }

        /// <summary>
        /// The application's major type, such as "NucleicAcid" or "MicroArray".
        /// </summary>
        public string AppType { get; set; }

        /// <summary>
        /// The application type the measurement was sent from, such as "dsDNA" or "Microarray".
        /// </summary>
        public string AppTypeSearchable { get; set; }

        public DataVector Spectrum { get; set; }

        public byte[] Blob { get; set; }
    }
}

namespace Pegasus.Common.Contracts.MeasureEngine
{
    using DataStorage.Schema;

    /// <summary>
    /// What every measurement is sent with; the engine keeps it in the measurement's WorkflowArgs.
    /// </summary>
    public class MeasurementSettings
    {
        public int CuvettePathLength { get; set; }

        public string BeamPath { get; set; }

        public string SearchableAppName { get; set; }

        public List<string> DynamicColumns { get; set; }

        public double Factor { get; set; }

        public string OligoSequence { get; set; }
    }

    public class NucleicAcidSettings : MeasurementSettings
    {
        public bool BaselineCorrectionIsChecked { get; set; }

        public float BaseLineCorrectionWavelength { get; set; }

        public string Species { get; set; }
    }

    public class MicroArraySettings : MeasurementSettings
    {
        public bool IsAnalysisCorrectionChecked { get; set; }

        public float AnalysisCorrectionWavelength { get; set; }

        public string SampleType { get; set; }

        public string ExtCoef { get; set; }

        public string NucleicAcidUnit { get; set; }

        public DyeInfo Dye1 { get; set; }

        public DyeInfo Dye2 { get; set; }
    }

    /// <summary>
    /// Published by the measure engine when a blank or a sample is finished.
    /// </summary>
    public interface ISampleMeasurementProgressEvent
    {
        MeasurementTO Measurement { get; }
    }
}

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    /// <summary>
    /// The analysis engine's findings for one measured sample, with the measurement it replaces.
    /// </summary>
    public interface IAnalysisAlertEvent
    {
        Guid MeasurementId { get; }

        MeasurementTO Measurement { get; }

        List<AlertMetaData> AlertMetaDataList { get; }
    }

    /// <summary>
    /// One finding: the contaminant it names, the help page that explains it, and, on the alert that
    /// carries it, the deconvolution of the spectrum.
    /// </summary>
    public class AlertMetaData
    {
        public string Name { get; set; }

        public string Help { get; set; }

        public DeconvolutionData Deconvolution { get; set; }
    }

    public class DeconvolutionData
    {
        /// <summary>
        /// The concentration of the sample with its impurities taken out.
        /// </summary>
        public double PureAvrConc { get; set; }

        /// <summary>
        /// Why there is no corrected concentration, where there is none.
        /// </summary>
        public string PureAvrConcErrorText { get; set; }

        public DataVector PureSpectrum { get; set; }

        public double PurityConfidenceLevel { get; set; }

        public List<Impurity> Impurities { get; set; }
    }

    public class Impurity
    {
        public string ImpurityComponentName { get; set; }

        public double ImpurityConcentration { get; set; }

        public string ImpurityConfidenceLevel { get; set; }

        public DataVector ImpuritySpectrum { get; set; }
    }
}

namespace Pegasus.Common.Contracts.DataEngine
{
    public class MicroArrayData
    {
        public int MicroArrayId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double ExtCoeff1000 { get; set; }

        public double ExtCoeff { get; set; }

        public double MolWeight { get; set; }

        public string ProteinSubType { get; set; }
    }

    public interface IDyeQueryResponseEvent
    {
        List<Pegasus.Client.Core.Domain.Dye> Dyes { get; }
    }

    public interface IMicroArrayQueryResponseEvent
    {
        List<MicroArrayData> MicroArraies { get; }
    }
}

namespace DataStorage.Schema
{
    /// <summary>
    /// A dye as a microarray measurement is sent with it.
    /// </summary>
    public class DyeInfo
    {
        public int DyeId { get; set; }

        public string Name { get; set; }

        public bool Locked { get; set; }

        public string Unit { get; set; }

        public double Coefficient { get; set; }

        public double Wavelength { get; set; }

        public double Correction260 { get; set; }

        public double Correction280 { get; set; }
    }
}
