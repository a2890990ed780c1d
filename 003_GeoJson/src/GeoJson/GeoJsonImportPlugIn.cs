/*
 * Imports .geojson files into a Rhino document. AddFileTypes registers the extension. ReadFile
 * first prompts for a DataSource toggle and stores the chosen value in the plug-in settings. It
 * then reads the whole file as text and passes it to the GeoJSONCore parser with the current layer
 * index and the toggle value. Finally it prints the parser's version.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.IO;
using Rhino.PlugIns;


namespace GeoJson
{
    public class GeoJsonImportPlugIn : FileImportPlugIn
    {
        public GeoJsonImportPlugIn() { Instance = this; }
        public static GeoJsonImportPlugIn Instance { get; private set; }

        protected override FileTypeList AddFileTypes(FileReadOptions options)
        {
            var rc = new FileTypeList();
            rc.AddFileType("GeoJson (*.geojson)", "geojson");
            return rc;
        }

        protected override bool ReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options)
        {
            bool rc = false;

            // Defaults to false when no value has been stored yet; true selects the "UserString"
            // side of the toggle below.
            bool useUserString = Settings.GetBool("DataSource", false);

            // Options
            GetString go = new GetString();
            go.AcceptNothing(true);
            go.SetCommandPrompt("Options");
            var dataSourceOption = new OptionToggle(useUserString, "Internal", "UserString");
            int dataSourceOptionIndex = go.AddOptionToggle("DataSource", ref dataSourceOption);

            // Get Options
            while (true)
            {
                var get_rc = go.Get();
                if (get_rc == GetResult.Nothing)
                {
                    break;
                }
                if (get_rc == GetResult.Cancel)
                {
                    return false;
                }
                if (get_rc == GetResult.Option)
                {
                    int optionIndex = go.OptionIndex();
                    if (optionIndex == dataSourceOptionIndex) useUserString = dataSourceOption.CurrentValue;
                    continue;
                }
            }

            // Saved only after the prompt is confirmed, so cancelling keeps the previously stored
            // choice.
            Settings.SetBool("DataSource", useUserString);

            string json = File.ReadAllText(filename);

            GeoJSONCore.GeoJson.Parse(json, doc, doc.Layers.CurrentLayerIndex, false, false, false, 0, useUserString);

            // Success is reported once Parse returns without throwing.
            rc = true;

            RhinoApp.WriteLine(GeoJSONCore.GeoJson.Version());

            return rc;
        }
    }
}
