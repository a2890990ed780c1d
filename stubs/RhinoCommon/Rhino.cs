// Stand-in for Rhino/RhinoCommon: the application, the document and its tables, holding only
// what the plug-ins call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);
        public static void WriteLine(string format, object arg0, object arg1) => Console.WriteLine(format, arg0, arg1);

        /// <summary>Lets what was printed so far reach the reader.</summary>
        public static void Wait() => Console.Out.Flush();
    }

    public static class RhinoMath
    {
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
    }

    public class RhinoDoc
    {
        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public GroupTable Groups { get; } = new GroupTable();
        public StringTable Strings { get; } = new StringTable();
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();

        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) => objects.Where(o => o.IsSelected).ToList();

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes).Id;

        /// <summary>A polyline of fewer than two points is not added, and Guid.Empty is returned.</summary>
        public Guid AddPolyline(Polyline polyline, ObjectAttributes attributes) => polyline.Count < 2 ? Guid.Empty : Add(new PolylineCurve(polyline), attributes).Id;

        /// <summary>Stores a copy of the attributes, so changing them afterwards changes only later objects.</summary>
        internal RhinoObject Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var rhinoObject = new RhinoObject(geometry, attributes.Duplicate());
            objects.Add(rhinoObject);
            return rhinoObject;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Starts with one layer, "Default", current.</summary>
    public class LayerTable
    {
        readonly List<Layer> layers = new List<Layer> { new Layer("Default", "Default") };

        public int CurrentLayerIndex { get; internal set; }

        public Layer this[int index] => layers[index];

        /// <summary>Finds a layer by its full path, "::" between a parent and its child, adding it
        /// and its missing parents when new.</summary>
        internal int FindOrAdd(string fullPath)
        {
            int index = layers.FindIndex(l => l.FullPath == fullPath);
            if (index >= 0) return index;
            int separator = fullPath.LastIndexOf("::", StringComparison.Ordinal);
            if (separator >= 0) FindOrAdd(fullPath.Substring(0, separator));
            layers.Add(new Layer(separator < 0 ? fullPath : fullPath.Substring(separator + 2), fullPath));
            return layers.Count - 1;
        }
    }

    public class GroupTable
    {
        internal readonly List<string> Names = new List<string>();

        /// <summary>Returns the new group's index.</summary>
        public int Add(string groupName)
        {
            Names.Add(groupName);
            return Names.Count - 1;
        }
    }

    public class StringTable
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>Null for a key never set.</summary>
        public string GetValue(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void SetString(string key, string value) => values[key] = value;
    }
}
