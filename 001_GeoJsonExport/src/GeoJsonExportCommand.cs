/*
 * Registers a Rhino command that does no work and always reports success; exporting happens
 * through the plug-in's WriteFile path instead.
 */
using Rhino;
using Rhino.Commands;

namespace GeoJsonExport
{
    public class GeoJsonExportCommand : Command
    {
        public GeoJsonExportCommand()
        {
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static GeoJsonExportCommand Instance { get; private set; }

        public override string EnglishName => "GeoJsonExportCommand";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return Result.Success;
        }
    }
}
