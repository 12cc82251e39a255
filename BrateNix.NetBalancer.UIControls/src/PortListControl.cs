using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Control that works with the list of known ports.
/// </summary>
public partial class PortListControl : UserControl
{
    #region Known ports stuff.
    /// <summary>
    /// Loads known ports from the embedded resource file.
    /// </summary>
    /// <returns>Known ports, one entry per line of the file.</returns>
    private static IEnumerable<PortEntry> ReadKnownPorts()
    {
        // As an iterator, nothing here runs until the result is enumerated, and each enumeration
        // opens the resource stream again.
        Assembly myAssembly = Assembly.GetAssembly(typeof(PortsAssemblyMarker));
        Stream myStream = myAssembly.GetManifestResourceStream("BrateNix.NetBalancer.UIControls.Controls.Utils.KnownPorts.txt");

        // A missing resource yields an empty sequence rather than an error.
        if (myStream == null)
            yield break;

        // Disposing the reader also closes the stream, even when the caller stops enumerating
        // early.
        using (StreamReader sr = new StreamReader(myStream))
        {
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] components = line.Split(' ');
                int port;
                // A number that fails to parse leaves port as 0.
                int.TryParse(components[0], out port);
                yield return new PortEntry() { Port = port, PortInformation = components[1] };
            }
        }
    }
    #endregion
}
