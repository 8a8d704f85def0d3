/*
 * Reads the file named by the first argument, computes its MD5 digest and byte length, and saves
 * both as a small XML document at the path given by the second argument.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace lengthandMD5
    {
    class Program
        {
        /// <summary>
        /// Returns 0 on success; a missing or unreadable input file throws from File.OpenRead
        /// rather than returning an exit code.
        /// </summary>
        static int Main(string[] args)
            {
            // Arguments beyond two are ignored; with fewer than two, nothing is read or written.
            if (args.Length < 2)
                {
                Console.WriteLine("Incorrect argument count");
                return 1;
                }

           string sfileName = args[0];
           string sOutputNamewithPath = args[1];

           string sMD5 = "";
           long lFileLengthinBytes = 0;

            using (var MD5obj = MD5.Create())
                {
                using (var stream = File.OpenRead(sfileName))
                    {
                    // Both the length and the hash come from this one open stream.
                    lFileLengthinBytes = stream.Length;
                    // BitConverter yields pairs like "A1-B2"; removing the dashes and lowercasing
                    // gives a 32-character lowercase hex string.
                    sMD5 = BitConverter.ToString(MD5obj.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }

            //output these two pieces of information into the manifest-data.xml for the packaging script
            XDocument manifest = new XDocument(
                new XElement("manifest-data",
                    new XElement("manifest-md5", sMD5),
                    new XElement("manifest-length", lFileLengthinBytes.ToString())));
            // Save replaces any existing file at this path.
            manifest.Save(sOutputNamewithPath);
            Console.WriteLine("I computed {0} on a file {1} long. ", sMD5, lFileLengthinBytes.ToString());
            return 0;
            }
        }
    }
