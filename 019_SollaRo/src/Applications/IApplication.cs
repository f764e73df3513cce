/*
 * Defines components that are bound to a PowerPoint interop Application through Init and released
 * through Dispose.
 */
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using Newtonsoft.Json;
using EventCore;
using SollaRo.Models;
using System.IO.Pipes;

namespace SollaRo.Applications
{
    interface IApplication
    {
        void Init(Application app);

        void Dispose();
    }
}
