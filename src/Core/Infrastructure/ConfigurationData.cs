/*
 * Keeps settings in static properties and saves them as Name=Value text files in Folder.
 * ConfigurationData and GlobalSettings share the same Save and Load, which use reflection over the
 * public static properties of the type they are given, each with its own file. Save writes
 * writable value-type properties in invariant culture. Load parses each line back into the
 * property of that name. Until Load runs, the initializers below hold, and Folder must be set
 * before either call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Pegasus.Common.Constants;

namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// The instrument's stored settings. SaveToDatabase writes them to the settings file, and the
    /// program loads them from it when it starts.
    /// </summary>
    public static class ConfigurationData
    {
        /// <summary>
        /// Where the settings files are kept.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NucleicAcid");

        public static bool BaselineCorrectionDna { get; set; } = true;

        public static float BaselineWavelengthDna { get; set; } = 340f;

        public static bool BaselineCorrectionSsDna { get; set; } = true;

        public static float BaselineWavelengthSsDna { get; set; } = 340f;

        public static bool BaselineCorrectionRna { get; set; } = true;

        public static float BaselineWavelengthRna { get; set; } = 340f;

        public static bool BaselineCorrectionCustomFactor { get; set; } = true;

        public static float BaselineWavelengthCustomFactor { get; set; } = 340f;

        public static bool ProteinBaselineCorrection { get; set; } = true;

        public static float ProteinBaselineWavelength { get; set; } = 340f;

        public static bool AnalysisCorrection { get; set; } = true;

        public static float AnalysisWavelength { get; set; } = 340f;

        /// <summary>
        /// Stored by name and read back with Enum.Parse, e.g. "NucleicAcidUnit=NgPerUl".
        /// </summary>
        public static NucleicAcidUnitsEnum NucleicAcidUnit { get; set; } = NucleicAcidUnitsEnum.NgPerUl;

        /// <summary>
        /// The cuvette's path length in mm.
        /// </summary>
        public static double PathlengthChoice { get; set; } = 10;

        public static void SaveToDatabase() => Save(typeof(ConfigurationData), "configuration.txt");

        public static void Load() => Load(typeof(ConfigurationData), "configuration.txt");

        /// <summary>
        /// Writes each settable value property of the type as a Name=Value line; the main window, a
        /// WPF type, is never looked at.
        /// </summary>
        internal static void Save(Type settings, string fileName)
        {
            // The folder may not exist yet on the first save.
            Directory.CreateDirectory(Folder);
            // Strings are not value types, so Folder itself is never written. A double such as
            // 340.5 is saved as "340.5" with a dot whatever the machine's culture.
            File.WriteAllLines(Path.Combine(Folder, fileName), settings.GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.CanWrite && p.Name != nameof(GlobalSettings.MainWindow) && p.PropertyType.IsValueType)
                .Select(p => $"{p.Name}={Convert.ToString(p.GetValue(null), CultureInfo.InvariantCulture)}"));
        }

        internal static void Load(Type settings, string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            // With no file, every property keeps its default.
            if (!File.Exists(path))
            {
                return;
            }

            // Splits only at the first '=', so a value holding '=' stays whole; lines with no '='
            // are skipped.
            foreach (var entry in File.ReadAllLines(path).Select(line => line.Split('=', 2)).Where(pair => pair.Length == 2))
            {
                // A name with no matching property gives null and is skipped by the ?. below.
                var property = settings.GetProperty(entry[0], BindingFlags.Public | BindingFlags.Static);
                // A value that does not parse throws out of Load, and the lines after it are not
                // applied.
                property?.SetValue(null, property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, entry[1])
                    : Convert.ChangeType(entry[1], property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Uses the same file format as ConfigurationData but has its own file.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// 50 applies until Load reads a saved value.
        /// </summary>
        public static float CustomFactor { get; set; } = 50f;

        /// <summary>
        /// Set at run time and never saved, because a window is not a value type.
        /// </summary>
        public static Window MainWindow { get; set; }

        public static void Save() => ConfigurationData.Save(typeof(GlobalSettings), "globalsettings.txt");

        public static void Load() => ConfigurationData.Load(typeof(GlobalSettings), "globalsettings.txt");
    }
}
