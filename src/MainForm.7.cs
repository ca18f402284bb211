/*
 * Walks a dynamic media object's images, queuing each for download through AddTotemImage and
 * recording its name, passed through PrefixWithSuiImages, in the config's images map under its id.
 */
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;
using System;
using System.Data.SQLite;
using System.Windows.Forms;
using System.IO.Compression;
using System.Net.WebSockets;
using RestSharp.Authenticators;
using Buffer = System.Buffer;
using File = System.IO.File;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void PopulateTotemImages(dynamic totemMedia, dynamic totemConfig, Dictionary<string, List<string>> totemMediaImagesToDownload)
        {
            // Members are bound at run time, so a missing or mistyped member fails only when this
            // loop runs.
            foreach (var image in totemMedia.images)
            {
                var imageName = image.name.ToString();
                var imageHash = image.hashImage;
                var imageId = image.imageId;

                AddTotemImage(totemMediaImagesToDownload, imageHash.ToString(), imageName);
                // The download entry keeps the unprefixed name; only the config value is prefixed.
                totemConfig.images[imageId.ToString()] = (PrefixWithSuiImages(imageName));
            }
        }
    }
}
