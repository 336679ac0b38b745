using System;

namespace Infragistics
{
    /// <summary>
    /// Helpers shared by the editors.
    /// </summary>
    internal static class CoreUtilities
    {
        /// <summary>
        /// Smallest difference, relative to the values compared, that is not put down to rounding.
        /// </summary>
        private const double Epsilon = 2.2204460492503131e-016;

        /// <summary>
        /// True when the two values differ only by rounding error.
        /// </summary>
        internal static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
                return true;

            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -tolerance < delta && tolerance > delta;
        }

        /// <summary>
        /// Throws an ArgumentNullException when the value is null.
        /// </summary>
        internal static void ValidateNotNull(object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The target of the weak reference, or null once it has been collected or the reference
        /// itself can no longer be read.
        /// </summary>
        internal static object GetWeakReferenceTargetSafe(WeakReference weakReference)
        {
            try
            {
                return weakReference.Target;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
