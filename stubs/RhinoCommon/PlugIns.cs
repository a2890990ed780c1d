// Stand-in for Rhino/RhinoCommon: commands, plug-ins, their file types and settings, holding only
// what the plug-ins call. The members Rhino calls are protected internal, so the host can call them.
using System.Collections.Generic;
using Rhino.FileIO;

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Failure }

    public enum RunMode { Interactive }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
        /// <summary>This plug-in's own settings; they last while the host runs.</summary>
        public PersistentSettings Settings { get; } = new PersistentSettings();
    }

    public abstract class FileImportPlugIn : PlugIn
    {
        protected internal abstract FileTypeList AddFileTypes(FileReadOptions options);
        protected internal abstract bool ReadFile(string filename, int index, RhinoDoc doc, FileReadOptions options);
    }

    public abstract class FileExportPlugIn : PlugIn
    {
        protected internal abstract FileTypeList AddFileTypes(FileWriteOptions options);
        protected internal abstract WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options);
    }

    public enum WriteFileResult { Failure, Success, Cancel }

    public class FileTypeList
    {
        internal readonly List<string> Extensions = new List<string>();

        /// <summary>Returns the index that ReadFile and WriteFile are given for this type.</summary>
        public int AddFileType(string description, string extension)
        {
            Extensions.Add(extension);
            return Extensions.Count - 1;
        }
    }

    public class PersistentSettings
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int GetInteger(string key, int defaultValue) => Get(key, defaultValue);
        public bool GetBool(string key, bool defaultValue) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void SetInteger(string key, int value) => values[key] = value;
        public void SetBool(string key, bool value) => values[key] = value;
        public void SetString(string key, string value) => values[key] = value;

        T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }
}

namespace Rhino.FileIO
{
    public class FileReadOptions { }

    public class FileWriteOptions { }
}
