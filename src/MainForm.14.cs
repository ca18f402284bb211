/*
 * Reads a loader XML document for two settings: a numeric POS id taken from a nested group name,
 * and the text of the pod key's string element.
 */
using System.Windows.Forms;
using System.Xml;

namespace MenuTester;

public partial class MainForm : Form
{
    private int GetPosIdFromLoaderXml(XmlDocument document)
    {
        // check if POS exists
        dynamic posKey = document.SelectSingleNode("//group[@name='POS']");

        if (posKey == null)
        {
            return GetInvalidPosIdValue();
        }

        // Searches every named group nested under the POS group, at any depth.
        dynamic posIdKeys = posKey.SelectNodes(".//group[@name]");

        if (posIdKeys == null)
        {
            return GetInvalidPosIdValue();
        }

        foreach (dynamic posIdKey in posIdKeys)
        {
            if (posIdKey.Attributes.Count == 0)
            {
                continue;
            }

            foreach (dynamic attribute in posIdKey.Attributes)
            {
                if (attribute.Name == "name" && attribute.Value.StartsWith("POS"))
                {
                    // The first matching name wins; "POS12" gives 12, while a suffix that is not
                    // an integer makes int.Parse throw.
                    return int.Parse(attribute.Value.Replace("POS", ""));
                }
            }
        }

        return GetInvalidPosIdValue();
    }

    private string GetPodTypeFromLoaderXml(XmlDocument document)
    {
        dynamic podKey = document.SelectSingleNode("//key[@name='pod']/string");

        if (podKey == null)
        {
            // An empty string means no pod key was found.
            return "";
        }

        return podKey.InnerText;
    }
}
