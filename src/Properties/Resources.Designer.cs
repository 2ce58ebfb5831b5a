namespace CardReader.Properties
{
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// Pictures and assemblies embedded in the program (see CardReader.csproj).
    /// </summary>
    internal class Resources
    {
        static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("CardReader.Resources." + name);
        }

        static byte[] ReadBytes(string name)
        {
            using (Stream stream = Open(name))
            {
                if (stream == null) return null;
                MemoryStream memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static Bitmap error_128 { get { return new Bitmap(Open("error_128.png")); } }

        internal static Bitmap ok_128 { get { return new Bitmap(Open("ok_128.png")); } }

        internal static Bitmap locked_128 { get { return new Bitmap(Open("locked_128.png")); } }

        internal static byte[] GemCard { get { return ReadBytes("GemCard.dll"); } }

        /// <summary>
        /// Ookii.Dialogs is not embedded (see README): null, so Program's resolver fails as usual.
        /// </summary>
        internal static byte[] Ookii_Dialogs { get { return ReadBytes("Ookii.Dialogs.dll"); } }
    }
}
