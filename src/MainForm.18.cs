/*
 * Nested data holder, visible only within MainForm, pairing a catalog key with a string-to-string
 * image map.
 */
using System.Collections.Generic;
using System.Net.Security;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Data.SQLite;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private class ImageManifest
        {
            public string CatalogKey { get; set; } = null;
            /// <summary>
            /// Starts as an empty map, so entries can be added without a null check, while
            /// CatalogKey starts null.
            /// </summary>
            public Dictionary<string, string> Images { get; set; } = new Dictionary<string, string>();
        }
    }
}
