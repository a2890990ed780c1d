/*
 * Rhino command that prints a hard-coded table of five EPSG codes with short labels to the command
 * line, ordered by code. It reads and changes nothing in the document.
 */
using Rhino;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeoJsonExport
{
    public class EPSGList : Command
    {
        static EPSGList _instance;
        /// <summary>
        /// Rhino creates the command object; the constructor records it so Instance returns it.
        /// </summary>
        public EPSGList()
        {
            _instance = this;
        }

        ///<summary>The only instance of the EPSGList command.</summary>
        public static EPSGList Instance => _instance;

        public override string EnglishName => "EPSGList";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var list = new List<Tuple<int, string>>();
            list.Add(new Tuple<int, string>(3301, "Estonia"));
            list.Add(new Tuple<int, string>(3857, "Mercator"));
            list.Add(new Tuple<int, string>(32637, "Moscow"));
            list.Add(new Tuple<int, string>(3067, "Finland"));
            list.Add(new Tuple<int, string>(4326, "World"));
            // Sorting by the integer code prints 3067, 3301, 3857, 4326, 32637, whatever order the
            // entries were added in.
            list = list.OrderBy(x=>x.Item1).ToList();
            foreach (var item in list)
            {
                RhinoApp.WriteLine("{0} : {1}", item.Item1.ToString(), item.Item2);
            }
            return Result.Success;
        }
    }
}
