/*
 * Runs the host assembly built in stubs/RhinoCommon as a separate dotnet process, passes the
 * plug-in paths as arguments, feeds a script on standard input and returns all printed output.
 * Assembly paths come from the tests' own output folder, so every part must be built with the same
 * configuration and framework.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>Starts the stand-in Rhino host with plug-ins, as a user would, types lines into it
    /// and returns what it prints.</summary>
    static class Host
    {
        // The tests run from tests/bin/CONFIGURATION/net10.0/; each part builds to the same place in its folder.
        static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        /// <summary>
        /// Four levels up from tests/bin/CONFIGURATION/net10.0 is the folder holding tests and
        /// every part.
        /// </summary>
        static readonly string Root = Output.Parent.Parent.Parent.Parent.FullName;
        static string Built(string part, string assembly) => Path.Combine(Root, part, "bin", Output.Parent.Name, Output.Name, assembly + ".dll");

        public static readonly string Core = Built("004_GeoJSONCore", "GeoJSONCore");
        public static readonly string Export = Built("001_GeoJsonExport", "GeoJsonExport");
        /// <summary>
        /// Import002 and Import003 share an assembly name and differ only by folder.
        /// </summary>
        public static readonly string Import002 = Built("002_GeoJson", "GeoJson");
        public static readonly string Import003 = Built("003_GeoJson", "GeoJson");

        public static string Run(string[] plugIns, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Built("stubs/RhinoCommon", "RhinoCommon"));
            foreach (string plugIn in plugIns) start.ArgumentList.Add(plugIn);
            using var process = Process.Start(start);
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            // Closing standard input ends the script.
            process.StandardInput.Close();
            // Reading all output before waiting keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        public static string TempFile(string content = null)
        {
            // The GUID name keeps the tests' files apart. Without content no file is created,
            // which the cancel test relies on.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson");
            if (content != null) File.WriteAllText(file, content);
            return file;
        }

        public static JArray Features(string file) => (JArray)JObject.Parse(File.ReadAllText(file))["features"];
    }
}
