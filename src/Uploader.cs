using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace CardReader
{
    /// <summary>
    /// Puts card dumps and DDD files into the work folder and, when the program is online, sends
    /// them to the server. A failed send leaves the file in the folder.
    /// </summary>
    public class Uploader
    {
        private static Uploader instance = null;

        public static Uploader Instance
        {
            get
            {
                if (instance == null)
                    instance = new Uploader();
                return instance;
            }
        }

        public bool IsOnline
        {
            get { return Program.IsOnline; }
        }

        /// <summary>
        /// Settings.WorkDir, else "Cards" in the current directory; created when missing.
        /// </summary>
        private string WorkDir()
        {
            string dir = string.IsNullOrEmpty(Properties.Settings.Default.WorkDir) ? "Cards" : Properties.Settings.Default.WorkDir;
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void SaveFile(byte[] data, string name)
        {
            File.WriteAllBytes(Path.Combine(WorkDir(), name), data);
            Send(data, name);
        }

        public void CopyFile(string path)
        {
            SaveFile(File.ReadAllBytes(path), Path.GetFileName(path));
        }

        private void Send(byte[] data, string name)
        {
            if (!IsOnline)
                return;
            try
            {
                var postParameters = new Dictionary<string, object>();
                postParameters.Add("token", Properties.Settings.Default.Token);
                postParameters.Add("file", new FormUpload.FileParameter(data, name));
                HttpWebResponse response = FormUpload.MultipartFormDataPost(Properties.Settings.Default.Url + "Upload", "dumper 1.0", postParameters);
                response.Close();
            }
            catch (Exception ex)
            {
                // Not sent, a malformed proxy address too: the file stays in the work folder. An
                // error response is closed.
                (ex as WebException)?.Response?.Close();
            }
        }
    }
}
