namespace CardReader.Reading
{
    /// <summary>
    /// Driver data taken from the card file 05 20.
    /// </summary>
    public class DriverIdentification
    {
        public string cardNumber { get; set; }
        public string holderSurname { get; set; }
        public string holderFirstNames { get; set; }
    }
}
