/*
 * Adds a GeoJSON file type to Rhino's export dialog and writes the selected objects through
 * GeoJSONCore. WriteFile keeps defaults in two stores: the X/Y offset and scale are strings saved
 * inside the document, while EPSG, layer, Z, data source, geometry filter and evaluation range are
 * plug-in settings. It seeds an option prompt with those values, writes the confirmed values back
 * to both stores, and only then calls the exporter. The JSON text returned is written to the
 * chosen file. The two static helpers wrap the document string table and supply a default for
 * absent keys.
 */
using Rhino;
using Rhino.FileIO;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using System;
using System.Linq;
using System.IO;
using System.Text;
using GeoJSONCore;
using System.Net.Mime;
using Rhino.Geometry;
using System.Globalization;

namespace GeoJsonExport
{
    public class GeoJsonExportPlugIn : Rhino.PlugIns.FileExportPlugIn
	{
		public GeoJsonExportPlugIn()
        {
			Instance = this;
		}

        public static GeoJsonExportPlugIn Instance
        {
            get;
            private set;
        }

		protected override Rhino.PlugIns.FileTypeList AddFileTypes(FileWriteOptions options)
		{
			var fileTypeList = new Rhino.PlugIns.FileTypeList();
			fileTypeList.AddFileType("GeoJson (*.geojson)", "geojson");
			return fileTypeList;
		}

		protected override Rhino.PlugIns.WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
		{
            // Default EPSG used when no setting is stored yet.
            int defaultEpsg = 4326;            
            // Only selected objects are exported. With nothing selected, the exporter simply
            // receives an empty list.
            var objs = doc.Objects.GetSelectedObjects(false, false).ToList();
            string dump;
            List<ObjRef> objList = new List<ObjRef>();
            foreach (var item in objs)
            {
                objList.Add(new ObjRef(item));
            }
            // The "en" culture fixes a period as the decimal separator for both parsing and
            // saving, whatever the user's locale. For example, "1234.5" reads as 1234.5 and is
            // written back unchanged.
            CultureInfo Ci = new System.Globalization.CultureInfo("en");
            int epsg = base.Settings.GetInteger("EPSG", defaultEpsg);
            bool includeLayer = base.Settings.GetBool("IncludeLayer", false);
            bool useUserString = base.Settings.GetBool("DataSource", false);
            bool includeZ = base.Settings.GetBool("IncludeZ", false);
            string geoType = base.Settings.GetString("geoType", "Best");
            string propEval = base.Settings.GetString("propertyEvaluationRange", "Object");
            string GS_X, GS_Y, GS_Scale;
            GS_X = GetDocumentString(doc, "brimefen.geojson.X", "0");
            GS_Y = GetDocumentString(doc, "brimefen.geojson.Y", "0");
            GS_Scale = GetDocumentString(doc, "brimefen.geojson.Scale", "1");

            double offX = 0.0;
            double fxo;
            // A stored string that does not parse leaves the default in place (0 for offsets, 1
            // for scale) rather than throwing.
            if (double.TryParse(GS_X, System.Globalization.NumberStyles.Float, Ci, out fxo)) { offX = fxo; }
            double offY = 0.0;
            double fyo;
            if (double.TryParse(GS_Y, System.Globalization.NumberStyles.Float, Ci, out fyo)) { offY = fyo; }
            double Scale = 1.0;
            double fs;
            if (double.TryParse(GS_Scale, System.Globalization.NumberStyles.Float, Ci, out fs)) { Scale = fs; }
            GetString getOptions = new GetString();
            getOptions.AcceptNothing(true);
            getOptions.SetCommandPrompt("Options");
            // The true/0.0 arguments give the prompt a lower limit of 0, so values below zero
            // cannot be typed in.
            var xOpt = new OptionDouble(offX, true, 0.0);
            int xOptID = getOptions.AddOptionDouble("X", ref xOpt);
            var yOpt = new OptionDouble(offY, true, 0.0);
            int yOptID = getOptions.AddOptionDouble("Y", ref yOpt);
            var SOpt = new OptionDouble(Scale, true, 0.0);
            int sOptID = getOptions.AddOptionDouble("Scale", ref SOpt);
            // The integer option is also limited to values of 0 and above.
            var eOpt = new OptionInteger(epsg, true, 0);
            int eOptID = getOptions.AddOptionInteger("EPSG", ref eOpt);
            OptionToggle layerOpt = new OptionToggle(includeLayer, "Off", "On");
            int layerOptID = getOptions.AddOptionToggle("IncludeLayerName", ref layerOpt);
            OptionToggle includeZOpt = new OptionToggle(includeZ, "Off", "On");
            int includeZOptId = getOptions.AddOptionToggle("IncludeZ", ref includeZOpt);
            OptionToggle dataSourceOpt = new OptionToggle(useUserString, "Internal", "UserString");            
            int includeSrcId = getOptions.AddOptionToggle("DataSource", ref dataSourceOpt);
            var typeEvaluationString = new List<string>() { "Object", "Global" };
            // The saved name is matched to a position in this list. After the loop, the same list
            // turns the chosen index back into a name, so both must keep the same order.
            int typeEvalIndex = typeEvaluationString.IndexOf(propEval);
            int typeEvaluationID = getOptions.AddOptionList("typeEvaluation", typeEvaluationString.ToArray(), typeEvalIndex);
            var geoFilterStrings = new List<string>() { "Best", "Point", "LineString", "Polygone", "Text" };
            int geoType_index = geoFilterStrings.IndexOf(geoType);
            int geoFilterTypeId = getOptions.AddOptionList("geoFilter", geoFilterStrings.ToArray(), geoType_index);
            // Loops until the user presses Enter; each option click updates the local value and
            // prompts again. Escape cancels the export before anything is stored or written.
            while (true)
            {
                GetResult res = getOptions.Get();
                if (res == GetResult.Nothing)
                {
                    break;
                }
                else if (res == GetResult.Cancel)
                {
                    return Rhino.PlugIns.WriteFileResult.Cancel;
                }
                else if (res == GetResult.Option)
                {                    
                    // Options are told apart by the ids returned when they were added. List
                    // options have no ref holder, so their index is read from the selected option
                    // itself.
                    int SelOptionIndex = getOptions.OptionIndex();                    
                    if (SelOptionIndex == xOptID ) { offX = xOpt.CurrentValue; }
                    if (SelOptionIndex == yOptID) { offY = yOpt.CurrentValue; }
                    if (SelOptionIndex == sOptID) { Scale = SOpt.CurrentValue; }
                    if (SelOptionIndex == eOptID) { epsg = eOpt.CurrentValue; }
                    if (SelOptionIndex == layerOptID) { includeLayer = layerOpt.CurrentValue; }
                    if (SelOptionIndex == includeSrcId) { useUserString = dataSourceOpt.CurrentValue; }
                    if (SelOptionIndex == geoFilterTypeId) { geoType_index = getOptions.Option().CurrentListOptionIndex; }
                    if (SelOptionIndex == typeEvaluationID) { typeEvalIndex = getOptions.Option().CurrentListOptionIndex; }
                    if (SelOptionIndex == includeZOptId) { includeZ = includeZOpt.CurrentValue; }
                    continue;
                }
            }
            // Values are saved once the user confirms with Enter and before the export runs. They
            // therefore persist even if the export then fails.
            SetDocumentString(doc, "brimefen.geojson.X", offX.ToString(Ci));
            SetDocumentString(doc, "brimefen.geojson.Y", offY.ToString(Ci));
            SetDocumentString(doc, "brimefen.geojson.Scale", Scale.ToString(Ci));
            // The list index is converted back to its name. For example, index 2 gives
            // "LineString" and index 0 gives "Best".
            geoType = geoFilterStrings[geoType_index];
            propEval = typeEvaluationString[typeEvalIndex];
            base.Settings.SetString("geoType", geoType);
            base.Settings.SetString("propertyEvaluationRange", propEval);
            base.Settings.SetInteger("EPSG", epsg);
            base.Settings.SetBool("IncludeLayer", includeLayer);
            base.Settings.SetBool("DataSource", useUserString);
            base.Settings.SetBool("IncludeZ", includeZ);
            // The offset is passed as the vector (offX, offY, 0) and the EPSG as its decimal text,
            // so 4326 becomes "4326". A false result skips all file writing and returns Failure.
            if (GeoJSONCore.GeoJson.Export(doc, objList, out dump, new Vector3d(offX, offY, 0), epsg.ToString(), false, Scale, includeLayer, 
                geoType,propEval, useUserString, includeZ))
            {
                RhinoApp.WriteLine(GeoJSONCore.GeoJson.Version());
                if (File.Exists(filename))
                {
                    // An existing file is opened with Truncate so its old contents are cleared
                    // before the new text is written.
                    using (var fileStream = new FileStream(filename, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (var sw = new StreamWriter(fileStream, System.Text.Encoding.UTF8))
                        {
                            sw.Write(dump);
                        }
                    }
                }
                else
                {
                    // When no file exists yet, WriteAllText creates it and writes the whole text
                    // in one step.
                    File.WriteAllText(filename, dump);
                }
                return Rhino.PlugIns.WriteFileResult.Success;
            }
            return Rhino.PlugIns.WriteFileResult.Failure;
		}

        /// <summary>
        /// Returns the stored value, or defaultval when the table has no entry for the key
        /// (GetValue yields null).
        /// </summary>
        public static string GetDocumentString(RhinoDoc doc, string key, string defaultval="")
        {
            var retval = defaultval;
            string storedValue = doc.Strings.GetValue(key);
            if (storedValue != null)
            {
                retval = storedValue;
            }
            return retval;
        }
        /// <summary>
        /// Replaces any earlier value for the key. Because the table belongs to the document, the
        /// value is saved with it.
        /// </summary>
        public static void SetDocumentString(RhinoDoc doc, string key, string value)
        {
            doc.Strings.SetString(key,value);
        }
    }
}
