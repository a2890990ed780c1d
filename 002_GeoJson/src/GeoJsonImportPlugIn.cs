/*
 * Lets Rhino import .geojson files: the chosen file's whole text goes to GeoJSONCore's parser with
 * the target document and its current layer index, then the library version is printed.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

using System.IO;

using GeoJSONCore;
using Rhino.Collections;

namespace GeoJson
{
  public partial class GeoJsonImportPlugIn : Rhino.PlugIns.FileImportPlugIn
  {
    public GeoJsonImportPlugIn()
    {
      Instance = this;
    }

    public static GeoJsonImportPlugIn Instance { get; private set; }

    protected override FileTypeList AddFileTypes(FileReadOptions options)
    {
      FileTypeList list = new FileTypeList();
      // The description appears in the file dialog; the extension filters which files it lists.
      list.AddFileType("GeoJson (*.geojson)", "geojson");
      return list;
    }

    protected override bool ReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options) {
      bool bRc = false;

      string geoJsonString = File.ReadAllText(filename);

      // Parse geojson string
      GeoJSONCore.GeoJson.Parse(geoJsonString, doc, doc.Layers.CurrentLayerIndex, false, false, false, 0d);

      // Success is reported whenever reading and parsing return without throwing.
      bRc = true;
      RhinoApp.WriteLine(GeoJSONCore.GeoJson.Version());

      return bRc;
    }
  }
}
