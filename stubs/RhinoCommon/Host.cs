// Stand-in for Rhino itself: `dotnet RhinoCommon.dll PLUGIN.dll...` loads each plug-in assembly,
// creates its PlugIn class and each of its Command classes once, then reads commands from standard
// input, one a line, as typed at Rhino's command line. The drawing commands stand for what a user
// draws in Rhino.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino.Runtime
{
    public static class Host
    {
        static readonly RhinoDoc doc = new RhinoDoc();
        static readonly List<PlugIn> plugIns = new List<PlugIn>();
        static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            foreach (string path in args)
            {
                var types = Assembly.LoadFrom(Path.GetFullPath(path)).GetExportedTypes().Where(t => !t.IsAbstract).ToList();
                plugIns.AddRange(types.Where(t => t.IsSubclassOf(typeof(PlugIn))).Select(t => (PlugIn)Activator.CreateInstance(t)));
                foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Command))))
                {
                    var command = (Command)Activator.CreateInstance(type);
                    commands[command.EnglishName] = command;
                }
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }
            }
        }

        static void Run(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The rest of the line after its first count words, split as args are.
            string TextAfter(int count) => rest.Split(' ', count + 1, StringSplitOptions.RemoveEmptyEntries)[count];
            // Command names are matched whole, with case ignored, so the _ and - prefixes that
            // Rhino accepts before a command name are not understood here. The rest of the line is
            // not passed on, and the command's prompts read the lines that follow. At Rhino's
            // command line a space acts as Enter, so the next words would answer those prompts.
            if (commands.TryGetValue(words[0], out var command))
            {
                // The mode is always Interactive, whereas Rhino passes Scripted when the command
                // name is typed with a leading hyphen.
                Console.WriteLine($"{command.EnglishName}: {command.RunCommand(doc, RunMode.Interactive)}");
                return;
            }
            switch (words[0].ToLowerInvariant())
            {
                case "import":
                    var reader = FindFileType<FileImportPlugIn>(rest, p => p.AddFileTypes(new FileReadOptions()), out int readIndex);
                    Console.WriteLine("Import: " + (reader.ReadFile(rest, readIndex, doc, new FileReadOptions()) ? "Success" : "Failure"));
                    break;
                case "export":
                    var writer = FindFileType<FileExportPlugIn>(rest, p => p.AddFileTypes(new FileWriteOptions()), out int writeIndex);
                    Console.WriteLine("Export: " + writer.WriteFile(rest, writeIndex, doc, new FileWriteOptions()));
                    break;
                case "point":
                    Draw(new Geometry.Point(ParsePoint(args[0])));
                    break;
                case "polyline":
                    Draw(new PolylineCurve(args.Select(ParsePoint)));
                    break;
                case "circle":
                    Draw(new CircleCurve(ParsePoint(args[0]), ParseNumber(args[1])));
                    break;
                case "hatch":
                    var loops = rest.Split('|').Select(l => new PolylineCurve(l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint))).ToList();
                    Draw(new Hatch(loops[0], loops.Skip(1)));
                    break;
                case "dot":
                    Draw(new TextDot(TextAfter(1), ParsePoint(args[0])));
                    break;
                case "text":
                    double angle = ParseNumber(args[1]) * Math.PI / 180;
                    var plane = new Plane(ParsePoint(args[0]), new Vector3d(Math.Cos(angle), Math.Sin(angle), 0));
                    Draw(new AnnotationBase(plane, TextAfter(2)));
                    break;
                case "pointcloud":
                    Draw(new PointCloud(args.Select(ParsePoint)));
                    break;
                case "layer":
                    doc.Layers.CurrentLayerIndex = doc.Layers.FindOrAdd(rest);
                    break;
                case "setusertext":
                    foreach (var rhinoObject in doc.Objects.GetSelectedObjects(false, false))
                        rhinoObject.Attributes.SetUserString(args[0], TextAfter(1));
                    break;
                case "selall":
                    foreach (var rhinoObject in doc.Objects) rhinoObject.IsSelected = true;
                    break;
                case "list":
                    Display.ObjectList.Print(doc);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>The loaded file plug-in of type T whose file types hold the file's extension.</summary>
        static T FindFileType<T>(string filename, Func<T, FileTypeList> fileTypes, out int index) where T : PlugIn
        {
            string extension = Path.GetExtension(filename).TrimStart('.');
            foreach (var plugIn in plugIns.OfType<T>())
            {
                index = fileTypes(plugIn).Extensions.FindIndex(e => e.Equals(extension, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) return plugIn;
            }
            throw new InvalidOperationException($"no loaded plug-in handles .{extension} files");
        }

        /// <summary>Adds the geometry on the current layer; it alone is then selected.</summary>
        static void Draw(GeometryBase geometry)
        {
            foreach (var rhinoObject in doc.Objects) rhinoObject.IsSelected = false;
            doc.Objects.Add(geometry, new ObjectAttributes { LayerIndex = doc.Layers.CurrentLayerIndex }).IsSelected = true;
        }

        static Point3d ParsePoint(string text)
        {
            double[] xyz = text.Split(',').Select(ParseNumber).ToArray();
            return new Point3d(xyz[0], xyz[1], xyz[2]);
        }

        static double ParseNumber(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }
}
