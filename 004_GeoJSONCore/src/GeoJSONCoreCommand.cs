using Rhino;
using Rhino.Commands;

namespace GeoJSONCore
{
    /// <summary>
    /// Registered on the Rhino command line as GeoJSONCore_Dev; the command makes no change to the
    /// document yet.
    /// </summary>
    public class GeoJSONCoreCommand : Command
    {
        public GeoJSONCoreCommand()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a reference in a static property.
            Instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        public static GeoJSONCoreCommand Instance { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "GeoJSONCore_Dev";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Success is always returned, whatever the document or run mode.
            return Result.Success;
        }
    }

}
