/*
 * Checks the GeoJSON import in two ways. One runs the host with Import002 or Import003 and counts
 * lines of the List output with multiline regexes; the other calls GeoJson methods directly on an
 * in-memory RhinoDoc. The direct tests cover max_length resampling, the keep_flat, ignore_holes
 * and skip_attributes flags, ParsePoints, points whose coordinates fail, CurveToCoordinateList,
 * and Export with include_guid. Each import of Shapes yields eight objects, and the count
 * assertions multiply this by the number of imports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GeoJSONCore;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    public class ImportTests
    {
        // Eight objects: a point, a line, two lines, a polygon's exterior and hole, two polygons.
        const string Shapes = @"{""type"":""FeatureCollection"",""features"":[
            {""type"":""Feature"",""properties"":{""name"":""a"",""height"":12,""_id"":7},""geometry"":{""type"":""Point"",""coordinates"":[1,2]}},
            {""type"":""Feature"",""properties"":{},""geometry"":{""type"":""LineString"",""coordinates"":[[0,0],[5,0]]}},
            {""type"":""Feature"",""properties"":{},""geometry"":{""type"":""MultiLineString"",""coordinates"":[[[0,0],[1,0]],[[0,1],[1,1]]]}},
            {""type"":""Feature"",""properties"":{},""geometry"":{""type"":""Polygon"",""coordinates"":[
                [[0,0],[9,0],[9,9],[0,0]],[[2,1],[3,1],[3,2],[2,1]]]}},
            {""type"":""Feature"",""properties"":{},""geometry"":{""type"":""MultiPolygon"",""coordinates"":[
                [[[0,0],[1,0],[1,1],[0,0]]],[[[5,5],[6,5],[6,6],[5,5]]]]}}]}";

        /// <summary>
        /// Multiline makes ^ and $ match at every line, so each listed object or attribute line
        /// counts once.
        /// </summary>
        static int Count(string output, string pattern) => Regex.Matches(output, pattern, RegexOptions.Multiline).Count;

        [Fact]
        public void Import003AsksForTheDataSourceAndRemembersIt()
        {
            string file = Host.TempFile(Shapes);
            // Shapes is imported four times: the first answers DataSource=UserString, the second
            // accepts the remembered choice with an empty line, the third switches to Internal,
            // and the fourth is cancelled with Escape.
            string output = Host.Run(new[] { Host.Core, Host.Import003 }, "Layer Survey",
                "Import " + file, "DataSource=UserString", "", "Import " + file, "", "Import " + file, "DataSource=Internal", "",
                "Import " + file, "Escape", "List");

            Assert.Equal(3, Count(output, "^1.4.5$"));
            // Only the escaped import reports failure.
            Assert.Equal(1, Count(output, "^Import: Failure$"));
            // Three successful imports of 8 objects each give 24, all on the Survey layer.
            Assert.Equal(24, Count(output, @"^\S+ (Point|Curve) layer=Survey "));
            // The first two imports store height as a user string. The third stores it in the
            // dictionary as a Double, and name as a String.
            Assert.Equal(2, Count(output, "^  userstring height=12$"));
            Assert.Equal(1, Count(output, @"^  dictionary height=12 \(Double\)$"));
            Assert.Equal(1, Count(output, @"^  dictionary name=a \(String\)$"));
            // Neither data source stores the _id property.
            Assert.Equal(0, Count(output, "_id"));
            // Shapes has one polygon with a hole, so each of the three imports names one exterior
            // and one hole and groups them.
            Assert.Equal(3, Count(output, "name=Exterior groups=polygon-"));
            Assert.Equal(3, Count(output, "name=Hole groups=polygon-"));
        }

        [Fact]
        public void Import002StoresPropertiesAsUserStringsWithoutAsking()
        {
            string file = Host.TempFile(Shapes);
            string output = Host.Run(new[] { Host.Core, Host.Import002 }, "Import " + file, "List");

            // Import002 shows no option prompt, so the script is just Import followed by List.
            Assert.DoesNotContain("Options", output);
            Assert.Contains("Import: Success", output);
            // One import gives eight objects on the Default layer.
            Assert.Equal(8, Count(output, @"^\S+ (Point|Curve) layer=Default "));
            Assert.Equal(1, Count(output, "^  userstring height=12$"));
            Assert.Equal(1, Count(output, "name=Hole groups=polygon-"));
        }

        /// <summary>
        /// The cast assumes the object was imported as a PolylineCurve and throws otherwise.
        /// </summary>
        static Polyline Polyline(RhinoObject rhinoObject) => ((PolylineCurve)rhinoObject.Geometry).ToPolyline();

        [Fact]
        public void MaxLengthAddsEvenlySpacedPointsAndKeepsEveryVertex()
        {
            var doc = new RhinoDoc();
            // The first segment, of length 10, exceeds max_length 4 and is split into three equal
            // parts of 10/3. The second segment, of length 1, stays whole.
            GeoJson.Parse(@"{""features"":[{""type"":""Feature"",""properties"":{},""geometry"":{""type"":""LineString"",""coordinates"":[[0,0],[10,0],[10,1]]}}]}",
                doc, 0, max_length: 4);

            var points = Polyline(Assert.Single(doc.Objects));
            // The original vertices stay exact, while the inserted X values need the tolerance
            // comparer.
            Assert.Equal(new[] { 0, 10 / 3.0, 20 / 3.0, 10, 10 }, points.Select(p => p.X), new RoundedEqual());
            Assert.Equal(new[] { 0, 0, 0, 0, 1.0 }, points.Select(p => p.Y));
        }

        /// <summary>
        /// Compares with an absolute tolerance of 1e-9. GetHashCode returns a constant, so values
        /// within tolerance never land in different buckets and Equals alone decides.
        /// </summary>
        class RoundedEqual : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double value) => 0;
        }

        [Fact]
        public void KeepFlatIgnoreHolesAndSkipAttributes()
        {
            var doc = new RhinoDoc();
            GeoJson.Parse(@"{""features"":[
                {""type"":""Feature"",""properties"":{""name"":""a""},""geometry"":{""type"":""Polygon"",""coordinates"":[
                    [[0,0,5],[9,0,5],[9,9,5],[0,0,5]],[[2,1,5],[3,1,5],[3,2,5],[2,1,5]]]}},
                {""type"":""Feature"",""properties"":{""name"":""b""},""geometry"":{""type"":""MultiPolygon"",""coordinates"":[[
                    [[0,0,5],[9,0,5],[9,9,5],[0,0,5]],[[2,1,5],[3,1,5],[3,2,5],[2,1,5]]]]}}]}",
                doc, 0, skip_attributes: true, keep_flat: true, ignore_holes: true);

            // Ignoring holes leaves one curve per feature: the Polygon's exterior and the
            // MultiPolygon's single exterior.
            Assert.Equal(2, doc.Objects.Count());
            // Four vertices means the closed triangle ring without its hole.
            Assert.All(doc.Objects, o => Assert.Equal(4, Polyline(o).Count));
            // keep_flat sets the input Z of 5 to 0.
            Assert.All(doc.Objects.SelectMany(Polyline), p => Assert.Equal(0, p.Z));
            Assert.All(doc.Objects, o => Assert.Empty(o.Attributes.GetUserStrings()));
        }

        [Fact]
        public void ParsePointsKeepsPointsAndTheirPropertiesAligned()
        {
            // points and data are parallel lists: entry i of data holds the properties of point i.
            var points = new List<Point3d>();
            var data = new List<Dictionary<string, string>>();
            GeoJson.ParsePoints(@"{""features"":[
                {""type"":""Feature"",""properties"":{""_id"":""7""},""geometry"":{""type"":""Point"",""coordinates"":[1,2,3]}},
                {""type"":""Feature"",""properties"":{""skip"":""me""},""geometry"":{""type"":""LineString"",""coordinates"":[[0,0],[1,1]]}},
                {""type"":""Feature"",""properties"":{""b"":2},""geometry"":{""type"":""Point"",""coordinates"":[4,5]}}]}", ref points, ref data);

            // The LineString feature is skipped along with its properties, and the point without a
            // Z gets 0.
            Assert.Equal(new[] { 1.0, 4 }, points.Select(p => p.X));
            Assert.Equal(new[] { 3.0, 0 }, points.Select(p => p.Z));
            Assert.Equal("7", data[0]["_id"]);
            // The numeric property 2 is stored as the string "2".
            Assert.Equal("2", Assert.Single(data[1]).Value);
        }

        [Fact]
        public void PointsWhoseCoordinatesFailAreSkipped()
        {
            // The first point has a non-numeric coordinate and the second has only one coordinate.
            // Both Parse and ParsePoints skip them, keeping only the third point and its property.
            const string content = @"{""features"":[
                {""type"":""Feature"",""properties"":{""a"":""1""},""geometry"":{""type"":""Point"",""coordinates"":[""x"",2]}},
                {""type"":""Feature"",""properties"":{""b"":""2""},""geometry"":{""type"":""Point"",""coordinates"":[3]}},
                {""type"":""Feature"",""properties"":{""c"":""3""},""geometry"":{""type"":""Point"",""coordinates"":[4,5]}}]}";
            var doc = new RhinoDoc();
            GeoJson.Parse(content, doc, 0);
            var points = new List<Point3d>();
            var data = new List<Dictionary<string, string>>();
            GeoJson.ParsePoints(content, ref points, ref data);

            Assert.Equal("3", Assert.Single(doc.Objects).Attributes.GetUserString("c"));
            Assert.Equal(4, Assert.Single(points).X);
            Assert.Equal("3", Assert.Single(data)["c"]);
        }

        [Fact]
        public void EachPolygonOfAMultiPolygonHasItsOwnGroupAndNames()
        {
            string file = Host.TempFile(@"{""features"":[{""type"":""Feature"",""properties"":{},""geometry"":{""type"":""MultiPolygon"",""coordinates"":[
                [[[0,0],[9,0],[9,9],[0,0]],[[2,1],[3,1],[3,2],[2,1]]],
                [[[20,0],[29,0],[29,9],[20,0]],[[22,1],[23,1],[23,2],[22,1]]],
                [[[40,0],[41,0],[41,1],[40,0]]]]}}]}");
            string output = Host.Run(new[] { Host.Core, Host.Import002 }, "Import " + file, "List");

            // The first two polygons each have a hole, so each gets its own exterior and hole
            // under a single group, which [^,]+ matches to the end of the line. The third polygon
            // has no hole and is listed with an empty name and no groups.
            Assert.Equal(2, Count(output, "name=Exterior groups=polygon-[^,]+$"));
            Assert.Equal(2, Count(output, "name=Hole groups=polygon-[^,]+$"));
            Assert.Equal(1, Count(output, "name= groups=$"));
        }

        [Fact]
        public void CurveToCoordinateListTakesPolylinesOnly()
        {
            // A circle is not a polyline: the call returns false and still gives an empty array
            // rather than null.
            Assert.False(GeoJson.CurveToCoordinateList(new CircleCurve(new Point3d(0, 0, 0), 1), out JArray none));
            Assert.Empty(none);
            // Passing true includes Z in each coordinate.
            Assert.True(GeoJson.CurveToCoordinateList(new PolylineCurve(new[] { new Point3d(1, 2, 3), new Point3d(4, 5, 6) }), out JArray coordinates, true));
            Assert.Equal("[[1.0,2.0,3.0],[4.0,5.0,6.0]]", coordinates.ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void ExportWithIncludeGuidWritesEachObjectsId()
        {
            var doc = new RhinoDoc();
            var id = doc.Objects.AddPoint(new Point3d(1, 2, 0), new ObjectAttributes());
            // With a zero offset vector, include_guid adds each object's id as the property
            // __GUID.
            GeoJson.Export(doc, doc.Objects.Select(o => new ObjRef(o)).ToList(), out string content, new Vector3d(0, 0, 0), include_guid: true);

            Assert.Equal(id.ToString(), (string)JObject.Parse(content)["features"][0]["properties"]["__GUID"]);
        }
    }
}
