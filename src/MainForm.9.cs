/*
 * Copies the payments, style and languages sections of a totem media JSON object into a totem
 * config object, skipping any section that is missing or null. Payment entries also queue their
 * image for download and have their name rewritten before being stored.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        private void PopulateTotemPayments(dynamic totemMedia, dynamic totemConfig, Dictionary<string, List<string>> totemMediaImagesToDownload)
        {
            if (totemMedia.payments == null)
            {
                return;
            }

            foreach (JProperty pm in (JToken)totemMedia.payments)
            {
                var paymentMethodValue = pm.Value;
                // Read before the rewrite, so the image is queued under the unprefixed name.
                var imagePath = paymentMethodValue["name"].ToString();

                AddTotemImage(totemMediaImagesToDownload, paymentMethodValue["hashImage"].ToString(), imagePath);

                paymentMethodValue["name"] = PrefixWithSuiImages(imagePath);

                // Stores the modified entry under the same key, replacing any existing config
                // entry.
                totemConfig.payments[pm.Name] = paymentMethodValue;
            }
        }

        private void PopulateTotemStyle(dynamic totemMedia, dynamic totemConfig)
        {
            if (totemMedia.style == null)
            {
                return;
            }

            foreach (JProperty item in (JToken)totemMedia.style)
            {
                // Overwrites config style keys of the same name.
                totemConfig.style[item.Name] = item.Value;
            }
        }

        private void PopulateTotemLanguages(dynamic totemMedia, dynamic totemConfig)
        {
            if (totemMedia.languages == null)
            {
                return;
            }
            foreach (var lang in totemMedia.languages)
            {
                // Appends, so existing or duplicate languages are kept.
                totemConfig.languages.Add(lang.ToString());
            }
        }
    }
}
