// Stand-in for Rhino/RhinoCommon: no display here, so the host's List command prints the document's
// objects instead of showing them.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// Values here run 0 to 6. RhinoCommon's ObjectType is a flags enum with other values, so a
    /// flags check written against the stub proves nothing.
    /// </summary>
    public static class ObjectList
    {
        /// <summary>Prints each object: id, type, layer, name, groups, points, user strings and
        /// user dictionary entries.</summary>
        internal static void Print(RhinoDoc doc)
        {
            foreach (var rhinoObject in doc.Objects)
            {
                var attributes = rhinoObject.Attributes;
                Console.WriteLine($"{rhinoObject.Id} {rhinoObject.ObjectType} layer={doc.Layers[attributes.LayerIndex].FullPath} name={attributes.Name} groups={string.Join(",", attributes.Groups.Select(g => doc.Groups.Names[g]))}");
                Console.WriteLine("  points " + Points(rhinoObject.Geometry));
                var userStrings = attributes.GetUserStrings();
                foreach (string key in userStrings.AllKeys) Console.WriteLine($"  userstring {key}={userStrings[key]}");
                foreach (string key in attributes.UserDictionary.Keys)
                    Console.WriteLine($"  dictionary {key}={Format(attributes.UserDictionary[key])} ({attributes.UserDictionary[key].GetType().Name})");
            }
        }

        static string Points(GeometryBase geometry) => geometry switch
        {
            Point point => Format(point.Location),
            PointCloud cloud => Format(cloud.GetPoints()),
            TextDot dot => $"{Format(dot.Point)} text={dot.Text}",
            AnnotationBase text => $"{Format(text.Plane.Origin)} angle={Format(Math.Round(Math.Atan2(text.Plane.XAxis.Y, text.Plane.XAxis.X) * 180 / Math.PI, 6))} text={text.PlainText}",
            CircleCurve circle => $"center={Format(circle.Center)} radius={Format(circle.Radius)}",
            PolylineCurve polyline => Format(polyline.ToPolyline()),
            Hatch hatch => string.Join(" | ", hatch.Get3dCurves(true).Concat(hatch.Get3dCurves(false)).Select(Points)),
            _ => "",
        };

        static string Format(IEnumerable<Point3d> points) => string.Join(" ", points.Select(Format));
        static string Format(Point3d point) => $"{Format(point.X)},{Format(point.Y)},{Format(point.Z)}";
        static string Format(object value) => FormattableString.Invariant($"{value}");
    }
}
