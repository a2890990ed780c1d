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
        static readonly string[] ExportHost = { Host.Core, Host.Export };

        static string Coordinates(JToken feature) => feature["geometry"]["coordinates"].ToString(Formatting.None);

        [Fact]
        public void EPSGListPrintsTheFiveCodesInAscendingOrder()
        {
            string output = Host.Run(ExportHost, "EPSGList");
            Assert.Contains("3067 : Finland\n3301 : Estonia\n3857 : Mercator\n4326 : World\n32637 : Moscow\n", output);
        }
    }
}
