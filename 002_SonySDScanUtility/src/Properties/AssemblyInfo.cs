using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Media Scan Utility")]
[assembly: AssemblyProduct("Media Scan Utility")]
[assembly: ComVisible(false)]

// Program builds the name of its single-instance mutex from this GUID.
[assembly: Guid("f96ac3d9-a4c5-497b-8554-4a582cabda42")]

// UpdateController compares this version with the one in the update description.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

[assembly: InternalsVisibleTo("GuiTests")]
