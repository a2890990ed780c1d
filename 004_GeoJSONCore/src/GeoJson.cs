/*
 * Converts Rhino document objects into a GeoJSON FeatureCollection string, and reads GeoJSON text
 * back either into Rhino geometry or into plain point and attribute lists. Export makes two passes
 * over the given objects. The first keeps the exportable object types, counts progress steps and
 * gathers every attribute key, plus one value type per key in "Global" mode. The second builds one
 * Feature per object, or one per point of a point cloud, with scaled and translated coordinates
 * and a property for every gathered key. Parse and ParsePoints walk the features array, turn
 * properties into string pairs and coordinate arrays into Point3d values through ParsePoint, and
 * Parse adds polylines, points and grouped polygon rings to the document.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeoJSONCore
{
    /// <summary>
    /// Holds no fields, so every member works only on its arguments and the methods can be called
    /// in any order without sharing state between calls.
    /// </summary>
    public static class GeoJson
    {
        /// <summary>
        /// Builds the whole FeatureCollection in memory and hands it back through file_content,
        /// which starts as "" and is assigned the JSON text at the end. translate is added to X and
        /// Y only; Z values are multiplied by scale but never translated. epsg goes into the crs
        /// name unchecked, and the method returns true on every path that reaches its end.
        /// </summary>
        public static bool Export(RhinoDoc doc, List<ObjRef> all_ref_objects, out string file_content, Vector3d translate, string epsg = "3857", bool include_guid = false, double scale = 1.0, bool includeLayerName= false, string geoType = "Best", string propertyTypeEvaluation = "Object", bool _includeUserString=true, bool _includeZ = false)
        {

            file_content = "";

            // This local is fixed at true, so both attribute passes below always run.
            bool includeRhinoAttributes = true;

            List<RhinoObject> all_rhino_objects = new List<RhinoObject>();
            Curve curve;
            PointCloud point_cloud;
            Point point;

            // The set removes duplicate keys across objects; the sorted list made from it fixes
            // the property order shared by every feature, and the type map is filled only when
            // propertyTypeEvaluation is "Global".
            HashSet<string> all_userStringKeys = new HashSet<string>();
            List<string> all_userString_sortedKeys = new List<string>();
            Dictionary<string, string> globalUserStrings_Types = new Dictionary<string, string>();

            // Counts progress steps rather than objects: one per kept object, but one per point
            // for a point cloud, matching the one feature per point written later.
            int obj_count = 0;
            

            // Only the six object types in the switch are kept for export, but the attribute block
            // after the switch runs for every referenced object, so keys from objects of other
            // types still become property columns.
            foreach (var obj_ref in all_ref_objects)
            {
                var rh_obj = obj_ref.Object();
                switch (rh_obj.ObjectType)
                {
                    case ObjectType.Curve:
                        all_rhino_objects.Add(rh_obj);
                        obj_count += 1;
                        break;
                    case ObjectType.Point:
                        all_rhino_objects.Add(rh_obj);
                        obj_count += 1;
                        break;
                    case ObjectType.PointSet:
                        point_cloud = (PointCloud)rh_obj.Geometry;
                        all_rhino_objects.Add(rh_obj);
                        // A cloud of 1000 points adds 1000 steps, since each point becomes its own
                        // Feature in the second pass.
                        obj_count += point_cloud.GetPoints().Length;
                        break;
                    case ObjectType.Hatch:
                        all_rhino_objects.Add(rh_obj);
                        obj_count += 1;
                        break;
                    case ObjectType.Annotation:
                        all_rhino_objects.Add(rh_obj);
                        obj_count += 1;
                        break;
                    case ObjectType.TextDot:
                        all_rhino_objects.Add(rh_obj);
                        obj_count += 1;
                        break;
                    default:
                        break;
                }

                if (includeRhinoAttributes)
                {


                    // _includeUserString picks the source of attributes: user strings when true,
                    // the user dictionary when false. The second pass reads the same source.
                    if (_includeUserString == true)
                    {
                        foreach (var key in rh_obj.Attributes.GetUserStrings().AllKeys)
                        {
                            all_userStringKeys.Add(key);
                            // In "Global" mode one type is kept per key across all objects. It
                            // starts as "int", moves to "double" and then to "string", and never
                            // moves back; for example the values "3", "4.5" and "abc" seen in that
                            // order leave the key as "string".
                            if (propertyTypeEvaluation == "Global")
                            {
                                string vartype = "int";
                                if (globalUserStrings_Types.ContainsKey(key))
                                {
                                    vartype = globalUserStrings_Types[key];
                                }

                                // Once a key is "string", no later value can change it, so parsing
                                // is skipped for it.
                                if (vartype == "string")
                                {
                                    continue;
                                }
                                else
                                {
                                    //check if value exists in this specific key
                                    
                                    if ( rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key))
                                    {
                                        // The containment check above always holds here, because
                                        // key comes from the same AllKeys list.
                                        double result;
                                        if (Double.TryParse(rh_obj.Attributes.GetUserString(key), out result))
                                        {

                                            // A number written as an integer keeps "int" only
                                            // while the key is still int; after any other number
                                            // (such as "4.5" or "3.0") has made it "double", it
                                            // stays "double".
                                            if (vartype == "int" && Int32.TryParse(rh_obj.Attributes.GetUserString(key), out _))
                                            {
                                                globalUserStrings_Types[key] = "int";
                                            }
                                            else
                                            {
                                                globalUserStrings_Types[key] = "double";
                                            }
                                        }
                                        else
                                        {
                                            // Any value that does not parse as a double turns the
                                            // key into "string" for all objects, so in the second
                                            // pass every feature writes that key as text, or ""
                                            // when the object lacks it.
                                            globalUserStrings_Types[key] = "string";

                                        }

                                    }

                                }
                            }
                        }
                    }
                    else
                    {
                        // The user dictionary branch types each value by its ToString() text, so a
                        // stored number is judged by how it prints, under the same int, double and
                        // string rules as above.
                        foreach (var key in rh_obj.Attributes.UserDictionary.Keys)
                        {
                            all_userStringKeys.Add(key);
                            if (propertyTypeEvaluation == "Global")
                            {
                                string vartype = "int";
                                if (globalUserStrings_Types.ContainsKey(key))
                                {
                                    vartype = globalUserStrings_Types[key];
                                }

                                if (vartype == "string")
                                {
                                    continue;
                                }
                                else
                                {
                                    //check if value exists in this specific key

                                    if (rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                    {
                                        double result;
                                        if (Double.TryParse(rh_obj.Attributes.UserDictionary[key].ToString(), out result))
                                        {

                                            // Same promotion rule as the user string branch: "int"
                                            // survives only while every value so far also parses
                                            // as Int32.
                                            if (vartype == "int" && Int32.TryParse(rh_obj.Attributes.UserDictionary[key].ToString(), out _))
                                            {
                                                globalUserStrings_Types[key] = "int";
                                            }
                                            else
                                            {
                                                globalUserStrings_Types[key] = "double";
                                            }
                                        }
                                        else
                                        {
                                            globalUserStrings_Types[key] = "string";

                                        }

                                    }

                                }
                            }
                        }
                    }
                }

            }

            // Copying the set into a list and sorting it with the default string comparer gives
            // the same property order in every feature of the output.
            foreach (var key in all_userStringKeys)
            {
                all_userString_sortedKeys.Add(key);
            }
            all_userString_sortedKeys.Sort();
            
            // Hides any meter already showing, then starts one spanning obj_count steps. Later
            // updates and the final hide run only when this call returned 1, and each
            // UpdateProgressMeter(1, false) advances the meter by one relative step.
            StatusBar.HideProgressMeter();
            int meter = StatusBar.ShowProgressMeter(0, obj_count, "Parsing", true, true);


            // GeoJson Core
            JObject RhinoFeatCollection = new JObject();
            // Writes a named crs member, "EPSG:" plus the epsg argument; the default "3857" gives
            // "EPSG:3857".
            RhinoFeatCollection["type"] = "FeatureCollection";
            RhinoFeatCollection["crs"] = new JObject();
            RhinoFeatCollection["crs"]["type"] = "name";
            RhinoFeatCollection["crs"]["properties"] = new JObject();
            RhinoFeatCollection["crs"]["properties"]["name"] = "EPSG:" + epsg;
            JArray features = new JArray();

            // A new JObject is created for every feature before it is filled and added, so no two
            // features share an object; a feature abandoned by continue is simply dropped.
            JObject geoJsonPart = new JObject();

            // Reused for every curve; it is overwritten by ToPolyline or TryGetPolyline before
            // each read.
            var plineSingle = new Polyline();
            

            
            foreach (var rh_obj in all_rhino_objects)
            {


                // Point Cloud
                if (rh_obj.ObjectType == ObjectType.PointSet)
                {
                    // Point clouds are exported only when geoType is "Best" or "Point"; any other
                    // value skips the whole cloud without advancing the meter.
                    if (geoType != "Best" && geoType != "Point") { continue; }
                    point_cloud = (PointCloud)rh_obj.Geometry;
                    var points = point_cloud.GetPoints().ToList();
                    foreach (var ipoint in points)
                    {
                        // One meter step per point, matching the count the first pass added for
                        // this cloud.
                        if (meter == 1) StatusBar.UpdateProgressMeter(1, false);
                        geoJsonPart = new JObject();
                        geoJsonPart["type"] = "Feature";

                        geoJsonPart["properties"] = new JObject();

                        geoJsonPart["geometry"] = new JObject();
                        geoJsonPart["geometry"]["type"] = "Point";
                        JArray cData = new JArray();

                        // Point cloud coordinates are scaled, then translated, as the other
                        // geometry is.
                        cData.Add((ipoint.X * scale) + translate.X);
                        cData.Add((ipoint.Y * scale) + translate.Y);
                        // Z enters the coordinates only when _includeZ is true, and it is scaled
                        // but not translated; for example Z 5 with scale 2 gives 10 whatever
                        // translate.Z is.
                        if (_includeZ == true)
                        {
                            cData.Add(ipoint.Z * scale);
                        }
                        geoJsonPart["geometry"]["coordinates"] = cData;
                        // __Z is written for every point whether or not Z is in the coordinates,
                        // so the height is still present in 2D output.
                        geoJsonPart["properties"]["__Z"] = ipoint.Z* scale;

                        if (includeLayerName)
                        {
                            // The layer is looked up by the object's layer index; Name is the
                            // layer's own name, and FullPath also includes its parent layers.
                            geoJsonPart["properties"]["_layerName"] = doc.Layers[rh_obj.Attributes.LayerIndex].Name;
                            geoJsonPart["properties"]["_layerPath"] = doc.Layers[rh_obj.Attributes.LayerIndex].FullPath;
                        }

                        if (includeRhinoAttributes)
                        {
                            // Point cloud properties come from the source _includeUserString
                            // picks, the one the first pass took the keys from. Numeric text is
                            // written as a number, and a missing key gets 0.
                            foreach (var key in all_userString_sortedKeys)
                            {

                                // Point cloud properties follow simpler rules than the other
                                // geometry: keys starting with "_" are not skipped and "Global"
                                // typing is not applied.
                                if (_includeUserString ? rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key) : rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                {
                                    string value = _includeUserString ? rh_obj.Attributes.GetUserString(key) : rh_obj.Attributes.UserDictionary[key].ToString();
                                    double result;
                                    if (Double.TryParse(value, out result))
                                    {
                                        geoJsonPart["properties"][key] = result;
                                    }
                                    else
                                    {
                                        geoJsonPart["properties"][key] = value;
                                    }

                                }
                                else
                                {
                                    geoJsonPart["properties"][key] = 0;
                                }

                            }
                        }

                        features.Add(geoJsonPart);

                    }
                }
                else
                {





                    // The meter advances before the geoType filters below, so an object that is
                    // then skipped still counts as a step.
                    if (meter == 1) StatusBar.UpdateProgressMeter(1, false);


                    // The geometry type is set by the object-type checks below, and the
                    // coordinates are filled in afterwards from cData.
                    geoJsonPart = new JObject();
                    geoJsonPart["type"] = "Feature";

                    geoJsonPart["properties"] = new JObject();

                    geoJsonPart["geometry"] = new JObject();

                    // Points and text dots are kept only for "Best" or "Point", annotations only
                    // for "Best" or "Text", and all three are written as GeoJSON Points.
                    if (rh_obj.ObjectType == ObjectType.Point)
                    {
                        if (geoType != "Best" && geoType != "Point") { continue; }
                        geoJsonPart["geometry"]["type"] = "Point";
                    }

                    if (rh_obj.ObjectType == ObjectType.TextDot)
                    {
                        if (geoType != "Best" && geoType != "Point") { continue; }
                        geoJsonPart["geometry"]["type"] = "Point";
                    }
                    if (rh_obj.ObjectType == ObjectType.Annotation)
                    {
                        if (geoType != "Best" && geoType != "Text") { continue; }
                        geoJsonPart["geometry"]["type"] = "Point";
                    }

                    // With geoType "LineString" a closed curve is written as a LineString; with
                    // "Polygone" an open curve is skipped. Any geoType not named here, "Text" for
                    // example, writes closed and open curves as LineStrings.
                    if (rh_obj.ObjectType == ObjectType.Curve)
                    {
                        curve = (Curve)rh_obj.Geometry;
                        if (geoType == "Point") { continue; }
                        if (curve.IsClosed)
                        {
                            if (geoType == "Best" || geoType == "Polygone") { geoJsonPart["geometry"]["type"] = "Polygon"; }
                            else
                            {
                                geoJsonPart["geometry"]["type"] = "LineString";
                            }
                        }
                        else
                        {
                            if (geoType == "Polygone") { continue; }
                            geoJsonPart["geometry"]["type"] = "LineString";
                        }

                    }

                    // Get3dCurves(false) returns the hatch's inner boundary curves; when there are
                    // any, the hatch becomes a MultiPolygon with holes, otherwise a Polygon from
                    // its outer boundary. Hatches are skipped for "Point" and "LineString".
                    if (rh_obj.ObjectType == ObjectType.Hatch)
                    {
                        var h = (Hatch)rh_obj.Geometry;
                        if (geoType == "Point") { continue; }
                        if (geoType == "LineString") { continue; }

                        if (h.Get3dCurves(false).Count() > 0)
                        {
                            geoJsonPart["geometry"]["type"] = "MultiPolygon";
                        }
                        else
                        {
                            geoJsonPart["geometry"]["type"] = "Polygon";
                        }




                    }



                    // Holds a single position for points, text dots and annotations, or a list of
                    // positions for a curve; hatches replace it through Coordinates_fromCurves.
                    JArray cData = new JArray();

                    //Point Entity
                    if (rh_obj.ObjectType == ObjectType.Point)
                    {
                        point = (Point)rh_obj.Geometry;

                        // Each position is X and Y scaled, then shifted; for example X 10 with
                        // scale 2 and translate.X 100 gives 120.
                        cData.Add((point.Location.X * scale) + translate.X);
                        cData.Add((point.Location.Y * scale) + translate.Y);
                        if (_includeZ == true)
                        {
                            cData.Add(point.Location.Z * scale);
                        }

                        geoJsonPart["geometry"]["coordinates"] = cData;
                    }

                    if (rh_obj.ObjectType == ObjectType.TextDot)
                    {
                        var tDot = (TextDot)rh_obj.Geometry;
                        Point3d pt = tDot.Point;

                        cData.Add((pt.X * scale) + translate.X);
                        cData.Add((pt.Y * scale) + translate.Y);
                        if (_includeZ == true)
                        {
                            cData.Add(pt.Z * scale);
                        }
                        geoJsonPart["geometry"]["coordinates"] = cData;


                        // The dot's text goes into __text, a name with a leading "_" that Parse
                        // drops when it reads the file back.
                        geoJsonPart["properties"]["__text"] = tDot.Text;
                    }

                    if (rh_obj.ObjectType == ObjectType.Annotation)
                    {
                        var annotation = (AnnotationBase)rh_obj.Geometry;
                        // The annotation is placed at the origin of its text plane.
                        Point3d pt = annotation.Plane.Origin;
                        cData.Add((pt.X * scale) + translate.X);
                        cData.Add((pt.Y * scale) + translate.Y);
                        if (_includeZ == true)
                        {
                            cData.Add(pt.Z * scale);
                        }
                        geoJsonPart["geometry"]["coordinates"] = cData;

                        // The angle stays 0 while the text plane's X axis is parallel to world
                        // X; else it is the counter-clockwise angle from world X, from 0 to 360
                        // degrees, so text turned clockwise counts on past 180.
                        double rotation_angle = 0;
                        // IsParallelTo returns 1 only when the axes point the same way, so an X
                        // axis pointing along negative world X is still measured and gives 180
                        // degrees.
                        if (annotation.Plane.XAxis.IsParallelTo(Vector3d.XAxis) != 1)
                        {
                            rotation_angle = Vector3d.VectorAngle(annotation.Plane.XAxis, Vector3d.XAxis);
                            // VectorAngle only gives values from 0 to pi, so a negative Y
                            // component is used to tell clockwise from counter-clockwise; 30
                            // degrees clockwise gives pi/6, which becomes 2 pi minus pi/6, or 330
                            // degrees.
                            if (annotation.Plane.XAxis.Y < 0) { rotation_angle = 2 * Math.PI - rotation_angle; }
                        }

                        // Writes 360 minus that angle, the clockwise angle. For example, 30
                        // degrees counter-clockwise gives 330, 30 degrees clockwise gives 30, and
                        // unrotated text gives 360, not 0.
                        geoJsonPart["properties"]["__angle"] = 360 - Rhino.RhinoMath.ToDegrees(rotation_angle);


                        // The annotation's plain text is written to __text.
                        geoJsonPart["properties"]["__text"] = annotation.PlainText;
                    }




                    if (rh_obj.ObjectType == ObjectType.Curve)
                    {
                        curve = (Curve)rh_obj.Geometry;




                        // A curve that is not already a polyline is approximated by one, using the
                        // fixed tolerance and length arguments passed here and no maximum segment
                        // length (positive infinity).
                        if (!curve.IsPolyline())
                        {
                            plineSingle = curve.ToPolyline(0.01, 5.0, 0.01, double.PositiveInfinity).ToPolyline();
                        }
                        else
                        {
                            // An exact polyline is read directly; when that fails the feature is
                            // dropped with a message, although the meter has already advanced for
                            // it.
                            if (!curve.TryGetPolyline(out plineSingle))
                            {
                                RhinoApp.WriteLine("Only polyline export is supported");
                                continue;
                            }
                        }



                        // Every polyline vertex becomes one position, including the repeated last
                        // vertex of a closed polyline.
                        foreach (var item in plineSingle)
                        {
                            var unitCoordinates = new JArray();
                            unitCoordinates.Add((item.X * scale) + translate.X);
                            unitCoordinates.Add((item.Y * scale) + translate.Y);
                            if (_includeZ == true)
                            {
                                unitCoordinates.Add(item.Z * scale);
                            }
                            cData.Add(unitCoordinates);
                        }

                        // Nesting depends on the polyline, not the chosen type: an open polyline
                        // gives a flat position list, while a closed one gets one more array level
                        // only for a non-LineString type. A closed five-vertex polyline gives
                        // [[p0..p4]] as a Polygon and [p0..p4] as a LineString.
                        if (!plineSingle.IsClosed)
                        {
                            geoJsonPart["geometry"]["coordinates"] = cData;
                        }
                        else
                        {
                            if (geoJsonPart["geometry"]["type"].ToString() != "LineString")
                            {
                                JArray cDataChild = new JArray();
                                cDataChild.Add(cData);
                                geoJsonPart["geometry"]["coordinates"] = cDataChild;
                            }
                            else
                            {
                                geoJsonPart["geometry"]["coordinates"] = cData;
                            }

                        }
                    }
                    if (rh_obj.ObjectType == ObjectType.Hatch)
                    {

                        var h = (Hatch)rh_obj.Geometry;

                        // Only the first outer boundary, c1[0], is used; a hatch with several
                        // outer loops exports just that one.
                        if (h.Get3dCurves(false).Count() > 0)
                        {
                            var c1 = h.Get3dCurves(true);
                            curve = c1[0];
                            var holes = h.Get3dCurves(false);
                            var multiPolygon = new JArray();
                            var polygonWithHoles = new JArray();

                            // cData is an out parameter and gets a new array on each call, so the
                            // exterior and every hole end up as separate arrays.
                            if (!Coordinates_fromCurves(curve, out cData, translate, scale, _includeZ == true) )
                            {
                                RhinoApp.WriteLine("Geojson.Export (Hatch exterior): Only polyline export is supported.");
                                continue;
                            }
                            polygonWithHoles.Add(cData);

                            foreach (var hole in holes)
                            {
                                if (!Coordinates_fromCurves(hole, out cData, translate, scale, _includeZ == true))
                                {
                                    RhinoApp.WriteLine("Geojson.Export (Hatch hole): Only polyline export is supported.");
                                    continue;
                                }
                                else
                                    polygonWithHoles.Add(cData);
                            }

                            // The result has the shape [[exterior, hole1, hole2, ...]]: a
                            // MultiPolygon holding one polygon whose first ring is the outer one.
                            multiPolygon.Add(polygonWithHoles);

                            geoJsonPart["geometry"]["coordinates"] = multiPolygon;
                        }
                        else
                        {
                            // Without holes the outer ring is wrapped once, giving the Polygon
                            // shape [[exterior]].
                            var c1 = h.Get3dCurves(true);
                            curve = c1[0];

                            if (!Coordinates_fromCurves(curve, out cData, translate, scale, _includeZ == true))
                            {
                                RhinoApp.WriteLine("Geojson.Export (Hatch): Only polyline export is supported.");
                                continue;
                            }
                            else
                            {
                                JArray cDataChild = new JArray();
                                cDataChild.Add(cData);
                                geoJsonPart["geometry"]["coordinates"] = cDataChild;
                            }

                            
                        }






                    }



                    // __GUID and the layer entries below are written after the geometry, and their
                    // leading "_" makes Parse leave them out on import.
                    if (include_guid) geoJsonPart["properties"]["__GUID"] = rh_obj.Id.ToString();

                    if (includeLayerName)
                    {
                        geoJsonPart["properties"]["_layerName"] = doc.Layers[rh_obj.Attributes.LayerIndex].Name;
                        geoJsonPart["properties"]["_layerPath"] = doc.Layers[rh_obj.Attributes.LayerIndex].FullPath;
                    }

                    if (includeRhinoAttributes)
                    {
                        // The second pass reads the same source the first pass used, so every key
                        // in the sorted list is looked up the same way for each object.
                        if (_includeUserString==true)
                        {
                            foreach (var key in all_userString_sortedKeys)
                            {
                                // Because keys starting with "_" are skipped here, user strings
                                // can never overwrite __GUID, _layerName or _layerPath, but user
                                // strings named that way are not exported at all.
                                if (key.Substring(0, 1) == "_") { continue; } //geo json parameters start with "_"
                                if (propertyTypeEvaluation == "Global")
                                {
                                    // Every collected key has an entry here, since in "Global"
                                    // mode the first pass writes one for each key it sees.
                                    string vartype = globalUserStrings_Types[key];

                                    if (vartype == "string")
                                    {
                                        if (!rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key))
                                        {
                                            // A string-typed key that the object lacks gets "",
                                            // while a numeric key gets 0 below, so each column
                                            // keeps a single JSON type across all features.
                                            geoJsonPart["properties"][key] = "";
                                        }
                                        else
                                        {
                                            geoJsonPart["properties"][key] = rh_obj.Attributes.GetUserString(key);
                                        }
                                    }
                                    else if (vartype == "double")
                                    {
                                        if (!rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key))
                                        {
                                            geoJsonPart["properties"][key] = 0;
                                        }
                                        else
                                        {
                                            double result;
                                            if (Double.TryParse(rh_obj.Attributes.GetUserString(key), out result))
                                            {
                                                geoJsonPart["properties"][key] = result;

                                            }
                                            else
                                            {
                                            }
                                        }


                                    }
                                    else if (vartype == "int")
                                    {
                                        if (!rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key))
                                        {
                                            geoJsonPart["properties"][key] = 0;
                                        }
                                        else
                                        {

                                            int result;
                                            // An int-typed key is written as a JSON integer, where
                                            // "Object" mode would write the same value as a
                                            // double.
                                            if (Int32.TryParse(rh_obj.Attributes.GetUserString(key), out result))
                                            {
                                                geoJsonPart["properties"][key] = result;
                                            }
                                            else
                                            {
                                            }
                                        }

                                    }
                                    else { }
                                }
                                else
                                {

                                    // In "Object" mode each value is typed on its own, so one key
                                    // can be a number in one feature and text in another; a
                                    // missing key always gets 0, even for a key that holds text
                                    // elsewhere.
                                    if (rh_obj.Attributes.GetUserStrings().AllKeys.Contains(key))
                                    {
                                        //check for double
                                        double result;
                                        if (Double.TryParse(rh_obj.Attributes.GetUserString(key), out result))
                                        {
                                            geoJsonPart["properties"][key] = result;


                                        }
                                        else
                                        {
                                            geoJsonPart["properties"][key] = rh_obj.Attributes.GetUserString(key);
                                        }

                                    }
                                    else
                                    {
                                        geoJsonPart["properties"][key] = 0;
                                    }
                                }





                            }
                        }
                        else
                        {
                            // Unlike the user string branch, the user dictionary branch does not
                            // skip keys that start with "_".
                            foreach (var key in all_userString_sortedKeys)
                            {

                                if (propertyTypeEvaluation == "Global")
                                {
                                    string vartype = globalUserStrings_Types[key];

                                    if (vartype == "string")
                                    {
                                        if (!rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                        {
                                            geoJsonPart["properties"][key] = "";
                                        }
                                        else
                                        {
                                            // Dictionary values are written as their ToString()
                                            // text.
                                            geoJsonPart["properties"][key] = rh_obj.Attributes.UserDictionary[key].ToString();
                                        }
                                    }
                                    else if (vartype == "double")
                                    {
                                        if (!rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                        {
                                            geoJsonPart["properties"][key] = 0;
                                        }
                                        else
                                        {
                                            double result;
                                            if (Double.TryParse(rh_obj.Attributes.UserDictionary[key].ToString(), out result))
                                            {
                                                geoJsonPart["properties"][key] = result;

                                            }
                                            else
                                            {
                                            }
                                        }


                                    }
                                    else if (vartype == "int")
                                    {
                                        if (!rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                        {
                                            geoJsonPart["properties"][key] = 0;
                                        }
                                        else
                                        {

                                            int result;
                                            if (Int32.TryParse(rh_obj.Attributes.UserDictionary[key].ToString(), out result))
                                            {
                                                geoJsonPart["properties"][key] = result;
                                            }
                                            else
                                            {
                                            }
                                        }

                                    }
                                    else { }
                                }
                                else
                                {
                                    if (rh_obj.Attributes.UserDictionary.ContainsKey(key))
                                    {
                                        //check for double
                                        double result;
                                        if (Double.TryParse(rh_obj.Attributes.UserDictionary[key].ToString(), out result))
                                        {
                                            geoJsonPart["properties"][key] = result;


                                        }
                                        else
                                        {
                                            geoJsonPart["properties"][key] = rh_obj.Attributes.UserDictionary[key].ToString();
                                        }

                                    }
                                    else
                                    {
                                        geoJsonPart["properties"][key] = 0;
                                    }
                                }
                            }
                        }
                    }


                    features.Add(geoJsonPart);
                }

            }

            // The features array is added after crs, so the output members come in the order type,
            // crs, features.
            RhinoFeatCollection["features"] = features;


            
            // JObject.ToString() produces indented JSON text.
            file_content = RhinoFeatCollection.ToString();
            if (meter == 1) StatusBar.HideProgressMeter();
            // Lets Rhino process pending events before the method returns.
            RhinoApp.Wait();
            return true;
        }

        /// <summary>
        /// Reads only Point features. Points and Data must already exist; both are cleared first
        /// and then grown in step, so Points[i] always belongs with Data[i]. Z is kept because
        /// keep_flat is left at its default.
        /// </summary>
        public static void ParsePoints(string FileContent, ref List<Point3d> Points, ref List<Dictionary<string, string>> Data)
        {
            Data.Clear();
            Points.Clear();

            int skipped = 0;
            // Malformed JSON makes JObject.Parse throw, and that exception is not caught here, so
            // it reaches the caller.
            JObject featureCollection = JObject.Parse(FileContent);
            try
            {
                // Reading the crs name only tests whether a crs is present; when it is missing the
                // exception is caught, a console note is written and parsing continues.
                string crsName = (string)featureCollection["crs"]["properties"]["name"];
            }
            catch
            {
                Console.WriteLine("There are no coordinate system specification");
            }
            JArray features = (JArray)featureCollection["features"];

            foreach (var geoJsonFeat in features)
            {
                Dictionary<string, string> rhinoAttributes = new Dictionary<string, string>();

                string feat_type = (string)geoJsonFeat["type"];
                // Entries whose type is not "Feature" are skipped without counting.
                if (feat_type != "Feature")
                {
                    continue;
                }

                JObject properties = (JObject)geoJsonFeat["properties"];



                // All properties are kept here, including names that start with "_", each as its
                // JToken ToString() text.
                foreach (var prop in (JContainer)properties)
                {
                    JProperty jProperty = (JProperty)prop;
                    rhinoAttributes[jProperty.Name] = jProperty.Value.ToString();
                }


                try
                {
                    // A geometry that cannot be cast to a JObject is reported as missing and
                    // counted as skipped before the real cast below.
                    JObject GeometryObject = (JObject)geoJsonFeat["geometry"];
                }
                catch
                {
                    Rhino.RhinoApp.WriteLine("Missing Geometry");
                    skipped++;
                    continue;
                }

                JObject geometry = (JObject)geoJsonFeat["geometry"];



                string geomType = (string)geometry["type"];

                List<Point3d> geom_parts = new List<Point3d>();

                if (geomType == "Point")
                {
                    try
                    {
                        double x = 0, y = 0, z = 0;
                        // A Point whose coordinates fail to parse leaves geom_parts empty, and
                        // the feature is skipped below.
                        if (ParsePoint(geometry["coordinates"], out x, out y, out z))
                        {
                            geom_parts.Add(new Point3d(x, y, z));
                        }


                    }
                    catch
                    {
                        skipped++;
                    }

                }
                else
                {
                    // Any geometry other than Point is skipped here.
                    continue;



                }

                if (geom_parts.Count == 0) continue;
                // Points and Data are added together, which keeps their indices matched.
                Points.Add(geom_parts[0]);

                Data.Add(rhinoAttributes);
            }
        }

        /// <summary>
        /// Adds each supported feature to doc on layer_index. keep_flat forces every Z to 0,
        /// ignore_holes drops inner rings, max_length 0 turns off densification, and as_userString
        /// chooses between user strings and the user dictionary. A count of skipped features is
        /// printed at the end.
        /// </summary>
        public static void Parse(string file_content, RhinoDoc doc, int layer_index, bool skip_attributes = false, bool keep_flat = false, bool ignore_holes = false, double max_length = 0, bool as_userString = true)
        {

            
            int skipped = 0;
            JObject featureCollection = JObject.Parse(file_content);
            try
            {
                string crsName = (string)featureCollection["crs"]["properties"]["name"];
            }
            catch
            {
                Console.WriteLine("There are no coordinate system specification");
            }
            JArray features = (JArray)featureCollection["features"];

            foreach (var geoJsonFeat in features)
            {
                Dictionary<string, string> rhinoAttributes = new Dictionary<string, string>();

                string feat_type = (string)geoJsonFeat["type"];
                if (feat_type != "Feature")
                {
                    continue;
                }

                JObject properties = (JObject)geoJsonFeat["properties"];

                if (!skip_attributes)
                {
                    foreach (var prop in (JContainer)properties)
                    {
                        JProperty jProperty = (JProperty)prop;
                        // Properties whose names start with "_", such as __GUID, _layerName or
                        // __angle written by Export, are left out and never become attributes.
                        if (jProperty.Name.StartsWith("_", StringComparison.Ordinal)) { continue; }
                        rhinoAttributes[jProperty.Name] = jProperty.Value.ToString();

                    }
                }
                try
                {
                    JObject GeometryObject = (JObject)geoJsonFeat["geometry"];
                }
                catch
                {
                    Rhino.RhinoApp.WriteLine("Missing Geometry");
                    skipped++;
                    continue;
                }

                JObject geometry = (JObject)geoJsonFeat["geometry"];



                string geomType = (string)geometry["type"];

                List<Point3d> geom_parts = new List<Point3d>();
                List<Polyline> plines = new List<Polyline>();
                // These structs are created once per feature. In MultiPolygon every loop pass
                // gives polygon_with_holes new lists before it is copied into the list, so each
                // entry keeps its own rings.
                MultiPolygon multipolygon = new MultiPolygon();
                PolygonWithHole polygon_with_holes = new PolygonWithHole();


                ///* MultiLineString *///
                if (geomType == "MultiLineString")
                {
                    // Each part becomes its own polyline; geom_parts is cleared per part, so
                    // points never carry over from one part to the next.
                    JArray MultiLineStringGeometries = (JArray)geometry["coordinates"];

                    foreach (var partialGeometry in MultiLineStringGeometries)
                    {


                        geom_parts.Clear();

                        foreach (var p in partialGeometry)
                        {
                            double x = 0, y = 0, z = 0;
                            if (ParsePoint(p, out x, out y, out z, keep_flat))
                            {
                                Point3d next_point = new Point3d(x, y, z);
                                // Only exact repeats, at distance 0, are dropped; points that are
                                // merely very close are kept.
                                if (geom_parts.Count > 0 && geom_parts.Last().DistanceTo(next_point) == 0)
                                {
                                    continue;
                                }

                                // The first point and every point when max_length is 0 are added
                                // directly, which also makes sure AddSteinerPoints is only called
                                // with a non-empty list.
                                if (max_length == 0 || geom_parts.Count == 0)
                                {
                                    geom_parts.Add(next_point);
                                }
                                else
                                {

                                    AddSteinerPoints(next_point, max_length, ref geom_parts);
                                }

                            }
                        }
                        var curve = new Polyline(geom_parts);

                        plines.Add(curve);
                    }
                }

                ///* Point *///
                else if (geomType == "Point")
                {

                    // A Point whose coordinate indexing throws is reported as missing and counted
                    // in skipped.
                    try
                    {
                        double x = 0, y = 0, z = 0;
                        if (ParsePoint(geometry["coordinates"], out x, out y, out z, keep_flat))
                        {
                            geom_parts.Add(new Point3d(x, y, z));
                        }
                    }
                    catch
                    {
                        Rhino.RhinoApp.WriteLine("Missing Point");
                        skipped++;

                    }

                }

                ///* MultiPolygon *///
                else if (geomType == "MultiPolygon")
                {

                    JArray polygonWithHoles = (JArray)geometry["coordinates"];
                    // Exterior rings here are neither cleaned of repeats nor densified, and a hole
                    // list is added before its points are parsed, so a hole with no parsable point
                    // stays as an empty list.
                    multipolygon.polygon = new List<PolygonWithHole>();

                    foreach (JArray polygons in polygonWithHoles)
                    {
                        polygon_with_holes.exterior = new List<Point3d>();
                        polygon_with_holes.holes = new List<List<Point3d>>();

                        JToken exterior = polygons[0];

                        foreach (JToken polyext in exterior)
                        {
                            double x = 0, y = 0, z = 0;
                            if (ParsePoint(polyext, out x, out y, out z, keep_flat))
                            {
                                polygon_with_holes.exterior.Add(new Point3d(x, y, z));
                            }

                        }

                        // With ignore_holes the polygon is stored with an empty holes list, so it
                        // is later drawn as a plain exterior polyline.
                        if (ignore_holes)
                        {
                            multipolygon.polygon.Add(polygon_with_holes);
                            continue;
                        }
                        //second bracket
                        for (int j = 1; j < polygons.Count(); j++)
                        {

                            polygon_with_holes.holes.Add(new List<Point3d>());
                            JToken hole = polygons[j];

                            foreach (JToken polyholepoint in hole)
                            {
                                double x = 0, y = 0, z = 0;
                                if (ParsePoint(polyholepoint, out x, out y, out z, keep_flat))
                                {
                                    polygon_with_holes.holes.Last().Add(new Point3d(x, y, z));
                                }
                            }

                        }
                        multipolygon.polygon.Add(polygon_with_holes);

                    }

                }

                ///* Polygon *///
                else if (geomType == "Polygon")
                {
                    // Only the first ring is the exterior; it is not densified, while holes below
                    // are densified with max_length, and holes with no parsed point are not
                    // stored.
                    JArray polygons = (JArray)geometry["coordinates"];
                    polygon_with_holes.exterior = new List<Point3d>();
                    polygon_with_holes.holes = new List<List<Point3d>>();


                    JToken exterior = polygons[0];

                    foreach (JToken polyext in exterior)
                    {
                        double x = 0, y = 0, z = 0;
                        if (ParsePoint(polyext, out x, out y, out z, keep_flat))
                        {
                            polygon_with_holes.exterior.Add(new Point3d(x, y, z));
                        }
                    }
                    int j = 1;
                    // With ignore_holes every ring index is stepped past, leaving holes empty so
                    // the polygon is added as one plain polyline.
                    while (j < polygons.Count)
                    {
                        if (ignore_holes)
                        {
                            j += 1;
                            continue;
                        }

                        geom_parts = new List<Point3d>();
                        foreach (JToken polyholepoint in polygons[j])
                        {
                            double x = 0, y = 0, z = 0;
                            if (ParsePoint(polyholepoint, out x, out y, out z, keep_flat))
                            {
                                Point3d next_point = new Point3d(x, y, z);

                                if (max_length == 0 || geom_parts.Count == 0)
                                {
                                    geom_parts.Add(next_point);
                                }
                                else
                                {
                                    AddSteinerPoints(next_point, max_length, ref geom_parts);
                                }
                            }
                        }
                        if (geom_parts.Count > 0) { polygon_with_holes.holes.Add(geom_parts); }
                        j += 1;
                    }

                }



                ///* LineString *///
                else if (geomType == "LineString")
                {

                    // A LineString is handled like one MultiLineString part: exact repeats
                    // dropped, long steps split by max_length.
                    foreach (var p in geometry["coordinates"])
                    {

                        double x = 0, y = 0, z = 0;
                        if (ParsePoint(p, out x, out y, out z, keep_flat))
                        {
                            Point3d next_point = new Point3d(x, y, z);
                            if (geom_parts.Count > 0 && geom_parts.Last().DistanceTo(next_point) == 0)
                            {
                                continue;
                            }
                            if (max_length == 0 || geom_parts.Count == 0)
                            {
                                geom_parts.Add(next_point);
                            }
                            else
                            {
                                AddSteinerPoints(next_point, max_length, ref geom_parts);
                            }
                        }
                    }
                    var curve = new Polyline(geom_parts);
                    
                    plines.Add(curve);
                }
                else
                {
                    // Other types, such as MultiPoint or GeometryCollection, are reported and
                    // skipped without adding to skipped.
                    RhinoApp.WriteLine("Geometry type {0} is not supported", geomType);
                    continue;



                }



                // Now, with a fresh attribute, we populate each attribute from a geometry-related info
                ObjectAttributes attributes = new ObjectAttributes();
                // A new ObjectAttributes is made per feature. In user dictionary mode numeric text
                // is stored as a double and other text as a string; for example "12.5" becomes
                // 12.5, while "abc" stays text.
                foreach (var kvp in rhinoAttributes)
                {
                    if (as_userString)
                    {
                        attributes.SetUserString(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        double value;
                        if (Double.TryParse(kvp.Value, out value))
                        {
                            attributes.UserDictionary.Set(kvp.Key, value);
                        }
                        else attributes.UserDictionary.Set(kvp.Key, kvp.Value);
                    }
                }


                // Finalize
                attributes.LayerIndex = layer_index;


                if (geomType == "LineString")
                {
                    // Built again from geom_parts, which holds the same points as the polyline
                    // already stored in plines.
                    Polyline polyline = new Polyline(geom_parts);
                    doc.Objects.AddPolyline(polyline, attributes);
                }
                if (geomType == "MultiLineString")
                {
                    foreach (var pl in plines)
                    {
                        doc.Objects.AddPolyline(pl, attributes);
                    }
                }
                if (geomType == "Point")
                {
                    // A Point whose coordinates failed to parse leaves this list empty, and
                    // nothing is added.
                    if (geom_parts.Count == 0) continue;
                    doc.Objects.AddPoint(geom_parts[0], attributes);
                }
                if (geomType == "Polygon")
                {
                    // A polygon with no parsed exterior point adds nothing.
                    if (polygon_with_holes.exterior.Count == 0)
                    {
                        continue;
                    }
                    if (polygon_with_holes.holes.Count == 0)
                    {
                        try
                        {
                            Polyline polygon = new Polyline(polygon_with_holes.exterior);
                            doc.Objects.AddPolyline(polygon, attributes);

                        }
                        catch
                        {
                            RhinoApp.WriteLine("Error on adding polyline");
                        }
                    }
                    else
                    {
                        // Rings of a polygon with holes go into a new group whose name is made
                        // unique with a fresh GUID, and are named "Exterior" and "Hole", so the
                        // rings can be matched up inside Rhino.
                        int polyline_group_id = doc.Groups.Add("polygon-" + Guid.NewGuid().ToString());
                        // The feature's own attributes are changed here, which only affects this
                        // feature because a new ObjectAttributes is made for each one.
                        attributes.AddToGroup(polyline_group_id);
                        attributes.Name = "Exterior";
                        Polyline polygon = new Polyline(polygon_with_holes.exterior);
                        doc.Objects.AddPolyline(polygon, attributes);
                        attributes.Name = "Hole";
                        foreach (List<Point3d> holes in polygon_with_holes.holes)
                        {
                            try
                            {
                                polygon = new Polyline(holes);
                                doc.Objects.AddPolyline(polygon, attributes);

                            }
                            catch
                            {
                                RhinoApp.WriteLine("Error on adding polyline");
                            }
                        }
                    }
                }
                if (geomType == "MultiPolygon")
                {
                    // An empty coordinates array leaves the list empty, and nothing is added.
                    if (multipolygon.polygon.Count == 0)
                    {
                        continue;
                    }
                    foreach (PolygonWithHole polygon_with_holes_loop in multipolygon.polygon)
                    {
                        // A polygon without holes uses the feature's attributes directly, with no
                        // group or name.
                        if (polygon_with_holes_loop.holes.Count == 0)
                        {
                            try
                            {
                                Polyline polygon = new Polyline(polygon_with_holes_loop.exterior);
                                doc.Objects.AddPolyline(polygon, attributes);

                            }
                            catch
                            {
                                RhinoApp.WriteLine("Error on adding polyline");
                            }
                        }
                        else
                        {
                            int polyline_group_id = doc.Groups.Add("polygon-" + Guid.NewGuid().ToString());
                            // Each polygon with holes gets its own copy of the feature's
                            // attributes, so its group and names do not carry over to the next
                            // polygon.
                            ObjectAttributes polygon_attributes = attributes.Duplicate();
                            polygon_attributes.AddToGroup(polyline_group_id);
                            polygon_attributes.Name = "Exterior";
                            Polyline polygon = new Polyline(polygon_with_holes_loop.exterior);
                            doc.Objects.AddPolyline(polygon, polygon_attributes);
                            polygon_attributes.Name = "Hole";
                            foreach (List<Point3d> holes in polygon_with_holes_loop.holes)
                            {
                                try
                                {
                                    polygon = new Polyline(holes);
                                    doc.Objects.AddPolyline(polygon, polygon_attributes);

                                }
                                catch
                                {
                                    RhinoApp.WriteLine("Error on adding polyline");
                                }
                            }
                        }
                    }
                }
            }
            // The total covers features with a geometry that could not be cast and Point features
            // whose coordinates threw.
            if (skipped > 0)
            {
                RhinoApp.WriteLine("Skipped {0} rows", skipped);
            }

            

        }


        /// <summary>
        /// Value type holding the polygons of one MultiPolygon feature; the list is null until
        /// Parse assigns one.
        /// </summary>
        public struct MultiPolygon
        {
            public List<PolygonWithHole> polygon;
        }

        /// <summary>
        /// Value type for one polygon: the outer ring and a list of inner rings, both null until
        /// assigned. Copying the struct copies the list references, not the lists.
        /// </summary>
        public struct PolygonWithHole
        {
            public List<Point3d> exterior;
            public List<List<Point3d>> holes;
        }



        /// <summary>
        /// Turns a curve into a GeoJSON position list with the same transform Export uses: X and Y
        /// scaled and then translated, Z only scaled and only when include_z is set. An exact
        /// polyline is used as it is; anything else is approximated, and the method returns true
        /// whenever it completes.
        /// </summary>
        public static bool Coordinates_fromCurves(Curve crv, out JArray coordinates, Vector3d translate, double scale = 1.0, bool include_z = false)
        {
            coordinates = new JArray();

            var plineSingle = new Polyline();

            if (!crv.TryGetPolyline(out plineSingle))
            {
                // The fixed approximation values here differ from those in Export's curve branch
                // only in the third argument, 0.1 instead of 0.01.
                plineSingle = crv.ToPolyline(0.01, 5.0, 0.1, double.PositiveInfinity).ToPolyline();
            }


            foreach (var item in plineSingle)
            {
                var unitCoordinates = new JArray();
                unitCoordinates.Add((item.X * scale) + translate.X);
                unitCoordinates.Add((item.Y * scale) + translate.Y);
                if (include_z) unitCoordinates.Add(item.Z * scale);
                coordinates.Add(unitCoordinates);
            }
            return true;
        }




        /// <summary>
        /// Writes raw coordinates, with no scale or translate, and returns false when the curve is
        /// not exactly a polyline, leaving coordinates as an empty array.
        /// </summary>
        public static bool CurveToCoordinateList(Curve crv, out JArray coordinates, bool include_z = false)
        {
            coordinates = new JArray();

            var plineSingle = new Polyline();

            if (!crv.TryGetPolyline(out plineSingle))
            {
                return false;
            }

            foreach (var item in plineSingle)
            {
                var unitCoordinates = new JArray();
                unitCoordinates.Add(item.X);
                unitCoordinates.Add(item.Y);
                if (include_z) unitCoordinates.Add(item.Z);
                coordinates.Add(unitCoordinates);
            }
            return true;
        }

        /// <summary>
        /// Reads a GeoJSON position into x, y and z. It returns false when x or y does not parse,
        /// with all three left at 0, and true otherwise.
        /// </summary>
        internal static bool ParsePoint(JToken coordinate, out double x, out double y,  out double z, bool keep_flat = false)
        {
            

            z =y=x = 0;
            // The values are parsed from each token's ToString() text. A position with fewer than
            // two entries makes the indexer throw rather than return false.
            if (!double.TryParse(coordinate[0].ToString(), out x)) return false;
            if (!double.TryParse(coordinate[1].ToString(), out y)) return false;

            // Z is read only from a position of exactly three entries: [1,2] and [1,2,3,4] both
            // give z 0, while [1,2,3] gives 3.
            if (coordinate.Count() != 3 || !double.TryParse(coordinate[2].ToString(), out z)) z = 0;
            if (keep_flat) z = 0;
            return true;
        }


        /// <summary>
        /// Splits the step from the last point to next into n equal parts, with n = floor(length /
        /// max_length) + 1. For example, length 25 and max 10 give n=3 and steps of about 8.33. A
        /// step no longer than max_length appends next alone.
        /// </summary>
        public static void AddSteinerPoints(Point3d next, double max_length, ref List<Point3d> Points)
        {
           // Points must not be empty, since Last() throws on an empty list; the callers in Parse
           // only call this once a first point is stored.
           var  last = Points.Last();
           var curve_part_vector = next - last;
            if (curve_part_vector.Length > max_length) // Steiner points
            {
                // The cast rounds the quotient down before adding 1, so a step of exactly twice
                // max_length is split in three: length 20 and max 10 give n=3 and steps of about
                // 6.67.
                int n = (int)(curve_part_vector.Length / max_length) + 1;
                curve_part_vector *= (1.0 / n);
                // The n-1 intermediate points are last + i steps, evenly spaced.
                for (int i = 1; i < n; i++)
                {
                    Points.Add(last + curve_part_vector * i);
                }
            }
            // next is always appended last, so the end of the step is exact even when it was
            // split.
            Points.Add(next);
        }



        /// <summary>
        /// Returns a fixed version string.
        /// </summary>
        public static string Version()
        {
            return "1.4.5";
        }
    }
}
