/*
 * Drives the export plug-in end to end. Each test starts a host process with the core and export
 * assemblies and types a script into it: create objects, select them with SelAll, then run Export
 * with a file path and option lines, where an empty line closes the option prompt. The test then
 * checks the printed text or reads the written GeoJSON back with Newtonsoft.Json to compare
 * geometry types, coordinates and properties. Options given once carry over to a later Export in
 * the same process.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The internal-data-source test adds Import003 to this set so that imported objects carry
        /// a user dictionary.
        /// </summary>
        static readonly string[] ExportHost = { Host.Core, Host.Export };

        /// <summary>
        /// Serialises without whitespace, and doubles keep a decimal point, so 2 prints as "2.0"
        /// and a pair as "[2.0,4.0]", the form the string assertions compare.
        /// </summary>
        static string Coordinates(JToken feature) => feature["geometry"]["coordinates"].ToString(Formatting.None);

        [Fact]
        public void EPSGListPrintsTheFiveCodesInAscendingOrder()
        {
            string output = Host.Run(ExportHost, "EPSGList");
            // The codes must appear as one block of "code : name" lines sorted by number, not by
            // name.
            Assert.Contains("3067 : Finland\n3301 : Estonia\n3857 : Mercator\n4326 : World\n32637 : Moscow\n", output);
        }

        [Fact]
        public void ExportWritesEachSelectedObjectAsAFeature()
        {
            string file = Host.TempFile();
            // Scale=2 doubles every coordinate, including Z because IncludeZ is on. The
            // SetUserText line follows the Point line, and the test expects its value on the first
            // feature.
            string output = Host.Run(ExportHost, "Layer Roads::Main", "Point 1,2,3", "SetUserText name first", "Dot 5,5,0 hello",
                "Text 1,1,0 30 label", "Polyline 0,0,0 10,0,0", "Polyline 0,0,0 4,0,0 4,4,0 0,0,0", "Circle 0,0,0 5",
                "Hatch 0,0,0 10,0,0 10,10,0 0,0,0", "Hatch 0,0,0 10,0,0 10,10,0 0,0,0 | 2,2,0 4,2,0 4,4,0 2,2,0", "PointCloud 1,1,1 2,2,2",
                "SelAll", "Export " + file, "Scale=2", "EPSG=3857", "IncludeZ=On", "IncludeLayerName=On", "DataSource=UserString", "");

            Assert.Contains("1.4.5", output);
            var json = JObject.Parse(File.ReadAllText(file));
            // EPSG=3857 is written as the named CRS "EPSG:3857".
            Assert.Equal("EPSG:3857", (string)json["crs"]["properties"]["name"]);
            var features = (JArray)json["features"];
            // Point, Dot and Text each give a Point; the open polyline gives a LineString; the
            // closed polyline, the circle and the one-boundary hatch give a Polygon each; the
            // hatch with a second boundary after "|" gives a MultiPolygon; the two cloud points
            // give two Points.
            Assert.Equal(new[] { "Point", "Point", "Point", "LineString", "Polygon", "Polygon", "Polygon", "MultiPolygon", "Point", "Point" },
                features.Select(f => (string)f["geometry"]["type"]));
            // Point 1,2,3 scaled by 2 gives [2,4,6].
            Assert.Equal("[2.0,4.0,6.0]", Coordinates(features[0]));
            Assert.Equal("first", (string)features[0]["properties"]["name"]);
            // The layer name is the last segment of "Roads::Main", while _layerPath keeps the full
            // path.
            Assert.Equal("Main", (string)features[0]["properties"]["_layerName"]);
            Assert.Equal("Roads::Main", (string)features[0]["properties"]["_layerPath"]);
            Assert.Equal("hello", (string)features[1]["properties"]["__text"]);
            Assert.Equal("label", (string)features[2]["properties"]["__text"]);
            // Text entered at 30 is exported as 330, the clockwise turn 360 − 30.
            Assert.Equal(330, (double)features[2]["properties"]["__angle"], 6);
            Assert.Equal("[[0.0,0.0,0.0],[20.0,0.0,0.0]]", Coordinates(features[3]));
            // The closed square of side 4 becomes one ring of side 8, its first point repeated at
            // the end.
            Assert.Equal("[[[0.0,0.0,0.0],[8.0,0.0,0.0],[8.0,8.0,0.0],[0.0,0.0,0.0]]]", Coordinates(features[4]));
            var circle = features[5]["geometry"]["coordinates"][0];
            Assert.True(circle.Count() > 8);
            // The circle of radius 5 becomes a ring of more than eight vertices, each 10 from the
            // origin after scaling, checked to six places.
            Assert.All(circle, p => Assert.Equal(10, Math.Sqrt(Math.Pow((double)p[0], 2) + Math.Pow((double)p[1], 2)), 6));
            Assert.Single(features[6]["geometry"]["coordinates"]);
            // The second boundary becomes a hole, so the MultiPolygon's first polygon holds two
            // rings.
            Assert.Equal(2, features[7]["geometry"]["coordinates"][0].Count());
            // Cloud points scale like any other geometry: 1,1,1 becomes [2,2,2].
            Assert.Equal("[2.0,2.0,2.0]", Coordinates(features[8]));
            // The second cloud point's Z of 2 is also written as the property __Z, scaled to 4.
            Assert.Equal(4, (double)features[9]["properties"]["__Z"]);
        }

        [Fact]
        public void GeoFilterKeepsOnlyItsTypes()
        {
            // Each filter writes to its own file, and the value "Polygone" is expected to keep the
            // Polygon features.
            string[] filters = { "Point", "LineString", "Polygone" };
            var files = filters.ToDictionary(f => f, f => Host.TempFile());
            // One process runs all three exports on the same selection. For each filter,
            // SelectMany appends an Export line, its geoFilter answer and the empty line that
            // closes that prompt.
            Host.Run(ExportHost, new[] { "Point 0,0,0", "Dot 1,1,0 dot", "Text 2,2,0 0 text", "Polyline 0,0,0 1,0,0", "Polyline 0,0,0 1,0,0 1,1,0 0,0,0",
                "Hatch 0,0,0 1,0,0 1,1,0 0,0,0", "PointCloud 3,3,0", "SelAll" }
                .Concat(filters.SelectMany(f => new[] { "Export " + files[f], "geoFilter=" + f, "" })).ToArray());

            string Types(string filter) => string.Join(" ", Host.Features(files[filter]).Select(f => (string)f["geometry"]["type"]));
            // Only three Point features are expected, although four point-like objects were added.
            Assert.Equal("Point Point Point", Types("Point"));
            Assert.Equal("LineString LineString", Types("LineString"));
            Assert.Equal("Polygon Polygon", Types("Polygone"));
        }

        [Fact]
        public void GlobalEvaluationWidensEachKeyFromIntToDoubleToString()
        {
            string file = Host.TempFile();
            // Key a holds 3, 4.5 and abc across the three points; b holds 3 and 4.5; c holds 3 and
            // 4 and is missing on the third point; d holds 3.0 on the first point only.
            Host.Run(ExportHost, "Point 0,0,0", "SetUserText a 3", "SetUserText b 3", "SetUserText c 3",
                "SetUserText d 3.0", "Point 1,0,0", "SetUserText a 4.5", "SetUserText b 4.5", "SetUserText c 4", "Point 2,0,0", "SetUserText a abc",
                "SelAll", "Export " + file, "DataSource=UserString", "typeEvaluation=Global", "");

            var properties = Host.Features(file).Select(f => f["properties"]).ToList();
            // Global evaluation picks one type per key across all features. Because a mixes int,
            // double and text, every a value is written as a string, in the form it was typed.
            Assert.Equal(new[] { "3", "4.5", "abc" }, properties.Select(p => (string)p["a"]));
            Assert.All(properties, p => Assert.Equal(JTokenType.String, p["a"].Type));
            // b widens from int to double, so its 3 is also written as a float.
            Assert.Equal(new[] { JTokenType.Float, JTokenType.Float }, properties.Take(2).Select(p => p["b"].Type));
            // c stays an integer throughout, and the third point, which has no c, gets 0.
            Assert.Equal(new[] { 3, 4, 0 }, properties.Select(p => (int)p["c"]));
            Assert.All(properties, p => Assert.Equal(JTokenType.Integer, p["c"].Type));
            // d keeps "3.0" as a float and does not shorten it to 3.
            Assert.Equal("3.0", properties[0]["d"].ToString(Formatting.None));
        }

        [Fact]
        public void OptionsAreRememberedAndANegativeNumberIsRefused()
        {
            // The first export runs with nothing selected and still writes a file with an empty
            // feature array.
            string empty = Host.TempFile();
            // The file is pre-filled with 5000 characters, so it parses only if the second export
            // replaced all of the old content.
            string file = Host.TempFile(new string('x', 5000));
            // X=-5 is refused and X=10 answers next. The second Export gives no options, so it
            // runs with the values set during the first.
            string output = Host.Run(ExportHost,
                "Export " + empty, "X=-5", "X=10", "Y=20", "Scale=2", "EPSG=3857", "IncludeLayerName=On", "geoFilter=Point", "",
                "Point 1,1,0", "Polyline 0,0,0 1,0,0", "SelAll", "Export " + file, "");

            Assert.Contains("X must be at least 0", output);
            Assert.Empty(Host.Features(empty));
            var json = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("EPSG:3857", (string)json["crs"]["properties"]["name"]);
            // The remembered geoFilter=Point drops the polyline, leaving one feature.
            var feature = Assert.Single(json["features"]);
            // Scale is applied before the offset: 1·2+10 = 12 and 1·2+20 = 22. There is no Z
            // because IncludeZ was never turned on.
            Assert.Equal("[12.0,22.0]", Coordinates(feature));
            // Objects added without a Layer command report the layer "Default".
            Assert.Equal("Default", (string)feature["properties"]["_layerName"]);
        }

        [Fact]
        public void InternalDataSourceExportsTheUserDictionaryOfImportedObjects()
        {
            string source = Host.TempFile(@"{""type"":""FeatureCollection"",""features"":[{""type"":""Feature"",
                ""properties"":{""height"":12,""kind"":""road""},""geometry"":{""type"":""Point"",""coordinates"":[1,2]}}]}");
            string file = Host.TempFile();
            // Importing with DataSource=Internal keeps the source properties in each object's user
            // dictionary, and exporting with Internal reads that dictionary back.
            Host.Run(new[] { Host.Core, Host.Export, Host.Import003 },
                "Import " + source, "DataSource=Internal", "", "SelAll", "Export " + file, "DataSource=Internal", "");

            var properties = Assert.Single(Host.Features(file))["properties"];
            // The integer 12 in the source JSON comes back as a float.
            Assert.Equal(JTokenType.Float, properties["height"].Type);
            Assert.Equal(12, (double)properties["height"]);
            Assert.Equal("road", (string)properties["kind"]);
        }

        [Fact]
        public void PointCloudIsOffsetLikeTheOtherGeometryWithItsUserStrings()
        {
            string file = Host.TempFile();
            Host.Run(ExportHost, "PointCloud 1,2,0 3,4,0", "SetUserText h 5", "SelAll", "Export " + file, "X=100", "Y=200", "DataSource=UserString", "");

            // The offset X=100, Y=200 with no scale moves 1,2 to 101,202 and 3,4 to 103,204.
            Assert.Equal(new[] { "[101.0,202.0]", "[103.0,204.0]" }, Host.Features(file).Select(Coordinates));
            // The cloud's single user string "5" goes to both point features and is exported as a
            // number.
            Assert.All(Host.Features(file), f => Assert.Equal(5, (double)f["properties"]["h"]));
        }

        [Fact]
        public void TextAngleIsTheClockwiseTurn()
        {
            string file = Host.TempFile();
            Host.Run(ExportHost, "Text 0,0,0 180 half", "Text 0,0,0 -30 right", "SelAll", "Export " + file, "");

            // The angle is negated modulo 360, so 180 stays 180 and −30 becomes 30. Rounding to
            // six places hides floating error.
            Assert.Equal(new[] { 180, 30.0 }, Host.Features(file).Select(f => Math.Round((double)f["properties"]["__angle"], 6)));
        }

        [Fact]
        public void EscapeCancelsTheExport()
        {
            string file = Host.TempFile();
            string output = Host.Run(ExportHost, "Point 0,0,0", "Export " + file, "Escape", "");

            // Escape at the option prompt cancels the command.
            Assert.Contains("Export: Cancel", output);
            // TempFile made no file here, so its absence shows that nothing was written.
            Assert.False(File.Exists(file));
        }
    }
}
