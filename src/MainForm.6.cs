/*
 * Builds a totem page configuration as a dynamic object by creating its empty collections, passing
 * the same object through a series of populate calls, and attaching a display setting last.
 */
using RestSharp;
using MenuTester;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Collections.Generic;
using System.Drawing.Imaging;
using RestSharp.Extensions;
using RestSharp.Authenticators;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private dynamic BuildTotemConfig(dynamic totemMedia, Dictionary<string, List<string>> totemMediaImagesToDownload)
        {
            // An ExpandoObject allows these members to be added at run time; all are created
            // before the populate calls so each call receives an object with them already present.
            dynamic totemPageChoice = new ExpandoObject();
            totemPageChoice.images = new Dictionary<string, string>();
            totemPageChoice.videos = new Dictionary<string, string>();
            totemPageChoice.languages = new List<string>();
            totemPageChoice.style = new Dictionary<string, object>();
            totemPageChoice.banner = new Dictionary<string, object>();
            totemPageChoice.payments = new Dictionary<string, object>();

            // Only these three calls also receive the caller's download dictionary, so any entries
            // they add are visible to the caller after return.
            PopulateTotemImages(totemMedia, totemPageChoice, totemMediaImagesToDownload);
            PopulateTotemBanner(totemMedia, totemPageChoice, totemMediaImagesToDownload);
            PopulateTotemPayments(totemMedia, totemPageChoice, totemMediaImagesToDownload);
            PopulateTotemStyle(totemMedia, totemPageChoice);
            PopulateTotemLanguages(totemMedia, totemPageChoice);
            PopulateTotemCustomImages(totemMedia, totemPageChoice);

            // Set after all populate calls.
            totemPageChoice.optionDisplaySetting = ResolveOptionDisplaySetting(totemMedia);

            return totemPageChoice;
        }
    }
}
