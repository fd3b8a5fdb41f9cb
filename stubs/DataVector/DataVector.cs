// Stand-in for the DataVectorInterfaces and DataVectorOperations libraries (not served by any
// registry here): the spectrum type, and reading one value off it.
using System;

namespace DataVectorInterfaces
{
    /// <summary>
    /// A spectrum: absorbance Y at each wavelength X, in ascending wavelength order.
    /// </summary>
    public class DataVector
    {
        public DataVector(double[] x, double[] y)
        {
            X = x;
            Y = y;
        }

        public double[] X { get; }

        public double[] Y { get; }
    }
}

namespace DataVectorOperations
{
    using DataVectorInterfaces;

    public static class VectorTools
    {
        /// <summary>
        /// Sets y to the value at x, interpolated linearly between the two nearest points. Returns
        /// false and leaves y alone when there is no vector or x lies outside it.
        /// </summary>
        public static bool ExtractElement(DataVector vector, double x, ref double y)
        {
            if (vector == null || vector.X.Length == 0 || x < vector.X[0] || x > vector.X[vector.X.Length - 1])
            {
                return false;
            }

            var upper = Array.FindIndex(vector.X, value => value >= x);
            if (vector.X[upper] == x)
            {
                y = vector.Y[upper];
                return true;
            }

            var lower = upper - 1;
            y = vector.Y[lower] + ((vector.Y[upper] - vector.Y[lower]) * (x - vector.X[lower]) / (vector.X[upper] - vector.X[lower]));
            return true;
        }
    }
}
