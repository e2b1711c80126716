/*
 * Holds the data folder prefix used for file paths. SetupDataPath adds three parent-directory
 * steps in front of it when the test file isn't found under the current prefix.
 */
using System;
using System.IO;

namespace Jalromex
{
    public class Program
    {
        static string dataPath = "";

        public static string DataPath
        {
            get
            {
                return dataPath;
            }
        }

        protected static void SetupDataPath(String testFilename)
        {
            if (!File.Exists(Path.Combine(dataPath, testFilename)))
            {
                dataPath = "../../../" + Program.dataPath;
            }
        }

    }
}
