// Stand-in for Rhino/RhinoCommon: document objects, their attributes and layers, and the user
// dictionary, holding only what the plug-ins call.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Rhino.Collections;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// These values count up one by one from zero. In RhinoCommon, ObjectType is a flags enum whose
    /// members are separate bits, so these values cannot be combined into filters the way
    /// RhinoCommon's can.
    /// </summary>
    public enum ObjectType { None, Point, PointSet, Curve, Hatch, Annotation, TextDot }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        internal bool IsSelected { get; set; }

        /// <summary>Follows the geometry.</summary>
        public ObjectType ObjectType => Geometry switch
        {
            Point => ObjectType.Point,
            PointCloud => ObjectType.PointSet,
            Curve => ObjectType.Curve,
            Hatch => ObjectType.Hatch,
            AnnotationBase => ObjectType.Annotation,
            TextDot => ObjectType.TextDot,
            _ => ObjectType.None,
        };
    }

    public class ObjRef
    {
        readonly RhinoObject rhinoObject;

        public ObjRef(RhinoObject rhinoObject)
        {
            this.rhinoObject = rhinoObject;
        }

        public RhinoObject Object() => rhinoObject;
    }

    public class ObjectAttributes
    {
        NameValueCollection userStrings = new NameValueCollection();
        internal List<int> Groups = new List<int>();

        public int LayerIndex { get; set; }
        public string Name { get; set; } = "";
        public ArchivableDictionary UserDictionary { get; private set; } = new ArchivableDictionary();

        public void AddToGroup(int groupIndex)
        {
            if (!Groups.Contains(groupIndex)) Groups.Add(groupIndex);
        }

        /// <summary>A copy: changing it leaves the attributes as they are.</summary>
        public NameValueCollection GetUserStrings() => new NameValueCollection(userStrings);

        public string GetUserString(string key) => userStrings[key];

        public bool SetUserString(string key, string value)
        {
            // A null value stays stored under its key, and true is always returned; RhinoCommon
            // removes the key when the value is null.
            userStrings[key] = value;
            return true;
        }

        public ObjectAttributes Duplicate() => new ObjectAttributes
        {
            LayerIndex = LayerIndex,
            Name = Name,
            userStrings = GetUserStrings(),
            Groups = new List<int>(Groups),
            UserDictionary = UserDictionary.Duplicate(),
        };
    }

    public class Layer
    {
        internal Layer(string name, string fullPath)
        {
            Name = name;
            FullPath = fullPath;
        }

        public string Name { get; }
        public string FullPath { get; }
    }
}

namespace Rhino.Collections
{
    /// <summary>Named values kept in the order they were first set.</summary>
    public class ArchivableDictionary
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> Keys => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object this[string key] => values[key];
        public void Set(string key, double value) => values[key] = value;
        public void Set(string key, string value) => values[key] = value;

        internal ArchivableDictionary Duplicate()
        {
            var copy = new ArchivableDictionary();
            foreach (var entry in values) copy.values[entry.Key] = entry.Value;
            return copy;
        }
    }
}
