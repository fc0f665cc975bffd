/*
 * COM-visible interface, with a fixed GUID, that passes a list of path strings to a locator.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteelLink.Application
{
    [Guid("7865788F-FF4D-40C0-AFBD-E30D583FBDC6")]
    [ComVisible(true)]
    public interface IAddinsLocator
    {
        void InstallLocator(List<string> paths);
    }
}
