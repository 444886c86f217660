// Stand-in for the attribute of the unmanaged-exports package (RGiesecke.DllExport),
// which no registry here serves. The package's build step that turns the marked
// method into a native export needs Windows tools and is not done here.
using System;

namespace RGiesecke.DllExport
{
    public class DllExport : Attribute
    {
    }
}
