/*
 * Unpacks a zip of server bundles into bundlesDir and rewrites selected XML loader configs along
 * the way. ExtractAndProcessBundles walks every entry once. Electronic-payment .cfg files take a
 * separate XML path that reads the PosId and rebuilds the PaymentTypes group. Other files under
 * server/bundles, apart from the excluded paths, are first copied to disk by ExtractBundleEntry
 * and then passed to ProcessBundleEntry, which picks an XML edit by folder and hands it to
 * updateLoader to overwrite that copy, so the copy must come first. RestoreTotemConfig stands
 * apart and makes sure internalorder holds a totemConfig.json.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using RestSharp;
using System.Xml;
using Newtonsoft.Json;

namespace MenuTester
{
    /// <summary>
    /// Bundle extraction and loader update functionality for the application
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Extracts and processes bundles from a zip archive
        /// </summary>
        /// <param name="zipBytes">The bytes of the zip file to process</param>
        private void ExtractAndProcessBundles(byte[] zipBytes) {
            // One buffer is allocated per archive and reused by ExtractBundleEntry for every
            // entry, so its size only bounds each Read call, not the size of an extracted file.
            byte[] buffer = new byte[5242880];

            // On these directories also contain server configuration files that we don't need to copy
            string[] dirs2avoid = [
                "/bohpump/",
                "/fiscalwrapper/",
                "/storecfg/",
                "/topic-client/",
                "/chrome/",
                "server/bundles/loader.cfg",
                "/alerts/",
                "/nperipherals/",
            ];
            
            using (var ms = new MemoryStream(zipBytes))
            using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read)) {
                // Entries are handled in archive order, and each is matched by substring tests on
                // its full path, so a folder name matches at any depth.
                foreach (ZipArchiveEntry zipEntry in archive.Entries) {
                    Console.WriteLine(zipEntry.FullName);
                    // Electronic-payment configs are tested first, so they never reach the generic
                    // copy branch below.
                    if (IsElectronicPaymentLoaderEntry(zipEntry)) {
                        ExtractElectronicPaymentLoader(zipEntry);
                    } else if (zipEntry.FullName.StartsWith("server/bundles") && zipEntry.Name != "" && !dirs2avoid.Any(zipEntry.FullName.Contains)) {
                        // Reaching here needs a path starting with server/bundles, a non-empty
                        // Name (directory entries have an empty Name) and none of the excluded
                        // fragments.
                        using (Stream entryStream = zipEntry.Open()) {
                            var loaderBundleDir = ExtractBundleEntry(zipEntry, entryStream, buffer);
                            // The plain copy is written before ProcessBundleEntry runs, and for
                            // recognised configs that copy is then overwritten with the edited
                            // XML.
                            ProcessBundleEntry(zipEntry, loaderBundleDir);
                        }
                    }
                }
            }
        }

        private bool IsElectronicPaymentLoaderEntry(ZipArchiveEntry zipEntry) {
            // Matches any .cfg inside an electronic-payment folder at any depth, including paths
            // outside server/bundles.
            return zipEntry.FullName.Contains("/electronic-payment/") && zipEntry.Name.EndsWith(".cfg");
        }

        private void ExtractElectronicPaymentLoader(ZipArchiveEntry zipEntry) {
            var xmlDocument = new XmlDocument();
            using (Stream entryStream = zipEntry.Open()) {
                xmlDocument.Load(entryStream);
            }
            // A missing or non-numeric PosId gives -1, and zero is rejected as well, so in those
            // cases nothing is written; since the generic branch is also skipped, the file is not
            // copied at all.
            int posId = GetPosIdFromPaymentTypes(xmlDocument);
            if (posId <= 0) {
                return;
            }
            AdaptElectronicPaymentLoader(xmlDocument, posId);
            // The target is always bundlesDir/electronic-payment, whatever folder the entry sat in
            // inside the archive.
            var electronicPaymentDir = Path.Combine(this.bundlesDir, "electronic-payment");
            if (!Directory.Exists(electronicPaymentDir)) {
                Directory.CreateDirectory(electronicPaymentDir);
            }
            using (var fileStream = new FileStream(Path.Combine(electronicPaymentDir, zipEntry.Name), FileMode.Create)) {
                xmlDocument.Save(fileStream);
            }
        }
        
        /// <summary>
        /// Callers treat any value at or below zero as invalid, so this sentinel only needs to be
        /// non-positive.
        /// </summary>
        private int GetInvalidPosIdValue() {
            return -1;
        }
        
        private int GetPosIdFromPaymentTypes(XmlDocument xmlDocument) {
            // Takes the first string under a PosId key anywhere inside the PaymentTypes group. It
            // must be read before AdaptElectronicPaymentLoader clears that group.
            var epPosIdNode = xmlDocument.SelectSingleNode("//group[@name='PaymentTypes']//key[@name='PosId']/string");
            
            if (epPosIdNode == null) {
                return GetInvalidPosIdValue();
            }
            
            // Whitespace is trimmed before parsing, so " 12 " yields 12, while "12a" or an empty
            // string yields -1.
            if (!int.TryParse(epPosIdNode.InnerText.Trim(), out int epPosId)) {
                return GetInvalidPosIdValue();
            }
            
            return epPosId;
        }
        
        private void AdaptElectronicPaymentLoader(XmlDocument xmlDocument, int posId) {
            // These integers are written, in this order, into the ElectronicTypes array of the
            // Fake group.
            var paymentTypedsToFilter = new[] { 1, 2, 3, 4, 9 };
            var paymentTypesGroupNode = xmlDocument.SelectSingleNode("//group[@name='PaymentTypes']");
            if (paymentTypesGroupNode != null) {
                // Clearing InnerXml drops every original child of PaymentTypes, so the group ends
                // up holding only the Fake group built below.
                paymentTypesGroupNode.InnerXml = "";
                
                // The built tree is group Fake > key PosId > string holding the PosId, plus key
                // ElectronicTypes > array > integer nodes; with PosId 7 the string text is "7".
                var fakeGroupNode = xmlDocument.CreateElement("group");
                fakeGroupNode.SetAttribute("name", "Fake");
                
                var posIdKeyNode = xmlDocument.CreateElement("key");
                posIdKeyNode.SetAttribute("name", "PosId");
                
                var posIdStringNode = xmlDocument.CreateElement("string");
                posIdStringNode.InnerText = posId.ToString();
                
                posIdKeyNode.AppendChild(posIdStringNode);
                fakeGroupNode.AppendChild(posIdKeyNode);
                
                var electronicTypesKeyNode = xmlDocument.CreateElement("key");
                electronicTypesKeyNode.SetAttribute("name", "ElectronicTypes");
                var electronicTypesArrayNode = xmlDocument.CreateElement("array");
                foreach (var paymentType in paymentTypedsToFilter) {
                    var paymentTypeNode = xmlDocument.CreateElement("integer");
                    paymentTypeNode.InnerText = paymentType.ToString();
                    electronicTypesArrayNode.AppendChild(paymentTypeNode);
                }
                electronicTypesKeyNode.AppendChild(electronicTypesArrayNode);
                fakeGroupNode.AppendChild(electronicTypesKeyNode);
                
                paymentTypesGroupNode.AppendChild(fakeGroupNode);
            }
	
            // This switch sits outside the PaymentTypes null check, so it applies to any document
            // that has this key, independent of the group rebuild above.
            var askDocumentProcessorString = xmlDocument.SelectSingleNode("//group[@name='ElectronicPayment']/key[@name='AskDocumentProcessor']/string");
            if (askDocumentProcessorString != null) {
                askDocumentProcessorString.InnerText = "Fake";
            }
        }

        private string ExtractBundleEntry(ZipArchiveEntry zipEntry, Stream entryStream, byte[] buffer)
        {
            // Zip entry names use '/', but Path.GetDirectoryName returns the platform's
            // separators, so the prefix is stripped in that form, with a separator appended to the
            // directory name. For "server/bundles/posctrl/a.cfg" this gives "posctrl\", and the
            // final path is bundlesDir\posctrl\; an entry directly under server/bundles goes to
            // bundlesDir.
            string bundlesPrefix = Path.Combine("server", "bundles") + Path.DirectorySeparatorChar;
            string loaderDir = (Path.GetDirectoryName(zipEntry.FullName) + Path.DirectorySeparatorChar).Replace(bundlesPrefix, "");
            loaderDir = Path.Combine(this.bundlesDir, loaderDir);

            // The check runs before any directory is created, so an entry whose path climbs out
            // with ".." throws here, propagating out of ExtractAndProcessBundles and stopping the
            // remaining entries.
            if (!IsInsideBundlesDir(loaderDir))
            {
                throw new InvalidDataException("Archive entry resolves outside the bundles directory: " + zipEntry.FullName);
            }

            if (!Directory.Exists(loaderDir))
            {
                Directory.CreateDirectory(loaderDir);
            }

            // The entry is read fully into memory in buffer-sized chunks and written in one call,
            // replacing any existing file of that name.
            using (var ms = new MemoryStream())
            {
                int bytesRead = entryStream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                    bytesRead = entryStream.Read(buffer, 0, buffer.Length);
                }
                File.WriteAllBytes(Path.Combine(loaderDir, zipEntry.Name), ms.ToArray());
            }

            // The returned folder is where ProcessBundleEntry later writes its edited copy of the
            // same entry.
            return loaderDir;
        }

        private bool IsInsideBundlesDir(string path)
        {
            // An empty bundlesDir is treated as the current directory, and both paths are made
            // absolute so relative parts and ".." are resolved before comparing.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(this.bundlesDir) ? "." : this.bundlesDir);
            string fullPath = Path.GetFullPath(path);
            // The prefix always ends with a separator, so a sibling such as "bundles2" does not
            // pass as inside "bundles". Both comparisons ignore case.
            string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            return fullPath.Equals(baseDir.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private void ProcessBundleEntry(ZipArchiveEntry zipEntry, string loaderDir)
        {
            // Branches are tested in order and only the first match applies; the folder tests use
            // Contains with surrounding slashes, so any depth matches.
            if (zipEntry.FullName.Contains("/posctrl/") && zipEntry.Name.EndsWith(".cfg")) {
                using (Stream entryStream = zipEntry.Open()){
                    // Sale types are read from this stream, and updateLoader then opens the entry
                    // again on its own stream for the edit.
                    FillSaleTypesFromLoaderFile(entryStream, zipEntry.Name);
                    updateLoader(zipEntry, loaderDir, updatePosCtrl);
                }
            } else if (zipEntry.FullName.Contains("/internalorder/") && zipEntry.Name.EndsWith(".cfg")) {
                updateLoader(zipEntry, loaderDir, updateInternalOrder);
            } else if (zipEntry.FullName.Contains("/device-manager/") && zipEntry.Name.EndsWith(".cfg")) {
                updateLoader(zipEntry, loaderDir, updateDeviceManager);		
            } else if (zipEntry.FullName.Contains("/sat/") && zipEntry.Name.EndsWith(".cfg")) {
                updateLoader(zipEntry, loaderDir, updateSat);		
            } else if (zipEntry.FullName.Contains("/nsalectrl/") && zipEntry.Name.EndsWith(".cfg")) {
                updateLoader(zipEntry, loaderDir, updateNsaleCtrl);
            } else if (zipEntry.Name.EndsWith("posSaleTypeNavigation.json")) {
                // This file is a JSON file that contains the navigation of the elements in possale. Even though we don't need it for the installation,
                // We use this file as information to calculate the posCtrl srv request body of each possale element, so we can test the Endpoints.
                using (Stream entryStream = zipEntry.Open()) {
                    FillNavsBySaleTypeAndPosFromJsonFile(entryStream, zipEntry.Name);
                }
            }
        }

        /// <summary>
        /// Saved bytes, when given, always replace the file. With null, an existing file is kept
        /// and only a missing one is created as an empty JSON object.
        /// </summary>
        private void RestoreTotemConfig(byte[] savedTotemConfig) {
            var installDir = Path.Combine(this.bundlesDir, "internalorder");
            if (!Directory.Exists(installDir)) {
                Directory.CreateDirectory(installDir);
            }
            
            var totemConfigFile = Path.Combine(installDir, "totemConfig.json");
            if (savedTotemConfig != null) {
                File.WriteAllBytes(totemConfigFile, savedTotemConfig);
            } else if (!File.Exists(totemConfigFile)) {
                File.WriteAllText(totemConfigFile, "{}");
            }
        }
        
        /// <summary>
        /// The callback mutates the parsed document in place. The result is then serialized and
        /// overwrites the file that ExtractBundleEntry just wrote into loaderDir under the same
        /// name.
        /// </summary>
        private void updateLoader(ZipArchiveEntry zipEntry, string loaderDir, Action<XmlDocument> func) {
            using (var entryStream = zipEntry.Open()) {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(entryStream);

                func(xmlDocument);

                using (var ms = new MemoryStream()) {
                    xmlDocument.Save(ms);
                    File.WriteAllBytes(Path.Combine(loaderDir, zipEntry.Name), ms.ToArray());
                }
            }
        }

        private void updateInternalOrder(XmlDocument xmlDocument) {
            // Only the first Host string under FlaskConfiguration is changed, and a missing node
            // leaves the document as loaded.
            var fnConfigHost = xmlDocument.SelectSingleNode("//group[@name='FlaskConfiguration']//key[@name='Host']/string");
            if(fnConfigHost != null) {
                fnConfigHost.InnerText     = "127.0.0.1";
            }
            
            // The key is searched in any group, not only FlaskConfiguration, and only the first
            // match is set.
            var treatPrinterErrorAsWarning = xmlDocument.SelectSingleNode("//key[@name='TreatPrinterErrorAsWarning']/string");
            if (treatPrinterErrorAsWarning != null) {
                treatPrinterErrorAsWarning.InnerText = "True";
            }
        }

        private void updateSat(XmlDocument xmlDocument) {
            // Only the first IsFake string under SatComponent is changed; without it the document
            // is saved unchanged.
            var isFakeConfig = xmlDocument.SelectSingleNode("//group[@name='SatComponent']//key[@name='IsFake']/string");
            if(isFakeConfig != null) {
                isFakeConfig.InnerText     = "True";
            }
        }

        private void updateNsaleCtrl(XmlDocument xmlDocument) {
            // Windows uses the ddls compiled for windows only, so we need to update the arguments according to the OS
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows)) {
                // Only arguments exactly equal to the linux path are swapped. On other platforms
                // the document is saved unchanged.
                var argumentNodes = xmlDocument.SelectNodes("//key[@name='Arguments']/array/string");
                foreach (XmlNode nodeArgument in argumentNodes) {
                    if (nodeArgument.InnerText == "../src/salecomp/bin/linux") {
                        nodeArgument.InnerText = "../src/salecomp/bin/windows";
                    }
                }
            }
        }

        /// <summary>
        /// This method update the device-manager configuration so it will perceive all devices as the ones present in the tested Totem. Otherwise it will treat some devices
        /// as if there was no such input connected to a Totem.
        /// </summary>
        private void updateDeviceManager(XmlDocument xmlDocument) {
            // Every string directly under a key in any printer group inside POS is set to
            // "printer", whatever its earlier value.
            var devicesKeysNode = xmlDocument.SelectNodes("//group[@name='POS']//group[@name='printer']/key/string");
            foreach(XmlNode node in devicesKeysNode) {
                node.InnerText = "printer";
            }
        }

        private void updatePosCtrl(XmlDocument xmlDocument) {
            // The descendant step "//string" catches strings at any depth under the printer key of
            // UsedServices, not only direct children.
            var usedServicesNode = xmlDocument.SelectNodes("//group[@name='UsedServices']/key[@name='printer']//string");
            foreach(XmlNode node in usedServicesNode) {
                node.InnerText = "printer";
            }
        }
    }
}
