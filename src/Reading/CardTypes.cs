/*
 * Enumerates card kinds, with Unknown placed below the zero-based values.
 */
namespace CardReader.Reading
{
    public enum CardTypes
    {
        Unknown = -1,
        ECTR = 0,
        /// <summary>
        /// Implicitly equals 1, following ECTR.
        /// </summary>
        SKZI
    }
}
