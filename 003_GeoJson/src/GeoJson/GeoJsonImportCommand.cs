/*
 * Registers a Rhino command under its English name and keeps the latest constructed instance in
 * the static Instance property.
 */
using Rhino.Input.Custom;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;

namespace GeoJson
{
    public class GeoJsonImportCommand : Command
    {
        public GeoJsonImportCommand() { Instance = this; }
        public static GeoJsonImportCommand Instance { get; private set; }
        public override string EnglishName => "GeoJsonImportCommand";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The command does no work and reports success, so running it leaves the document
            // unchanged.
            return Result.Success;
        }
    }
}
