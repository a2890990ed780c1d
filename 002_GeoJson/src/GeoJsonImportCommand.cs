/*
 * Registers a Rhino command whose constructor stores itself in the static Instance property and
 * whose run reports success without changing the document.
 */
using Rhino;
using Rhino.Commands;

namespace GeoJson
{
  public partial class GeoJsonImportCommand : Rhino.Commands.Command
  {
    public GeoJsonImportCommand()
    {
      Instance = this;
    }

    public static GeoJsonImportCommand Instance { get; private set; }

    public override string EnglishName
    {
      get { return "GeoJsonImportCommand"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return Result.Success;
    }
  }
}
