/*
 * Moves a media banner into the config, recording each image's hash and name in the download map
 * before prefixing its name, then storing the images and change time.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void PopulateTotemBanner(dynamic totemMedia, dynamic totemConfig, Dictionary<string, List<string>> totemMediaImagesToDownload)
        {
            // Without a banner, the config banner is left untouched.
            if (totemMedia.banner == null)
            {
                return;
            }

            var images = new List<dynamic>();
            foreach (var image in totemMedia.banner.images)
            {
                AddTotemImage(totemMediaImagesToDownload, image.hashImage.ToString(), image.name.ToString());
                image.name = PrefixWithSuiImages(image.name.ToString());
                images.Add(image);
            }

            // Replaces any existing images.
            totemConfig.banner["images"] = images;
            totemConfig.banner["changeTime"] = totemMedia.banner.changeTime;
        }
    }
}
