/*
 * Holds the module's fixed English display texts as get-only static properties in two static
 * classes: experiment names, tooltips, sequence and wavelength messages, and impurity names. Each
 * property returns a constant literal, so the texts do not depend on culture or on a resource
 * lookup, and reading them needs no setup.
 */
namespace Pegasus.Client.Core.Resources.Localization
{
    /// <summary>
    /// The module's English texts.
    /// </summary>
    public static class Strings
    {
        public static string AppMicroArray => "Microarray";

        public static string Corrected => "Corrected";

        public static string DNAContaminantDetection => "DNA Contaminant Detection";

        public static string RNAContaminantDetection => "RNA Contaminant Detection";

        public static string DefaultCustomFactorExperimentName => "Custom Factor";

        public static string DefaultDSDNAExperimentName => "dsDNA";

        public static string DefaultSSDNAExperimentName => "ssDNA";

        public static string DefaultRNAExperimentName => "RNA";

        public static string DefaultOligoDNAExperimentName => "Oligo DNA";

        public static string DefaultOligoRNAExperimentName => "Oligo RNA";

        /// <summary>
        /// The DNA message allows T, while the RNA message below allows U in its place.
        /// </summary>
        public static string DnaSequenceContainersInvalidChar => "The sequence may contain only A, T, C, G and spaces.";

        public static string RnaSequenceContainersInvalidChar => "The sequence may contain only A, U, C, G and spaces.";

        /// <summary>
        /// This is a composite format string, so the caller fills it with string.Format: the bounds
        /// 220 and 350 give "Enter a wavelength from 220 to 350 nm."
        /// </summary>
        public static string EnterWavelengthRange => "Enter a wavelength from {0} to {1} nm.";

        public static string HeaderCustomFactorToolTip => "Set the custom factor";

        public static string HeaderMicroArrayToolTip => "Set the sample type and the dyes";

        public static string HeaderOligoDNAToolTip => "Enter the oligo sequence";

        public static string NotAvailable => "N/A";

        public static string Original => "Original";

        public static string ToolTipsBlank => "Measure a blank";

        public static string ToolTipsMeasure => "Measure a sample";

        public static string WibHelpTitle => "Contaminant Help";
    }
}

namespace NDO.Resources
{
    /// <summary>
    /// Names of impurities that the contaminant analysis reports in mM.
    /// </summary>
    public static class NDOStrings
    {
        public static string deconImpurityGUHCL => "GuHCl";

        public static string deconImpurityGUITC => "GuITC";
    }
}
