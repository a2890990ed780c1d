global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Net.Http;
global using System.Reflection;
global using System.Runtime.InteropServices;
global using System.Threading;
global using System.Threading.Tasks;

global using Rhino;
global using Rhino.Commands;
global using Rhino.Display;
global using Rhino.DocObjects;
global using Rhino.Geometry;
global using Rhino.Input.Custom;
global using Rhino.PlugIns;
