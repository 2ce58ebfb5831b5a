using System;

namespace CardReader.Reading
{
    /// <summary>
    /// The card refused the PIN. Locked is set when no tries are left.
    /// </summary>
    public class PinIncorrectException : Exception
    {
        public int RetryCount { get; private set; }
        public bool Locked { get; private set; }

        public PinIncorrectException(int retryCount, bool locked)
            : base(string.Format("Неверный PIN, число оставшихся попыток: {0}", retryCount))
        {
            RetryCount = retryCount;
            Locked = locked;
        }
    }
}
