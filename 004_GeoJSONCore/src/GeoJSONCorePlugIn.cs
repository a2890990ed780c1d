using Rhino;
using Rhino.PlugIns;

namespace GeoJSONCore
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class GeoJSONCorePlugIn : PlugIn
    {
        public GeoJSONCorePlugIn()
        {
            // The host constructs this class once, so the static property then refers to the
            // loaded plug-in for other code to reach.
            Instance = this;
        }

        ///<summary>Gets the only instance of the GeoJSONCorePlugIn plug-in.</summary>
        public static GeoJSONCorePlugIn Instance { get; private set; }
    }
}
