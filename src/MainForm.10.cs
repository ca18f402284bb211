using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography;

using Newtonsoft.Json;
using RestSharp;

namespace MenuTester
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Copies the custom images of the totem media into the totem config,
        /// converting each entry to a dictionary. Nothing is changed when the
        /// media has no custom images.
        /// </summary>
        private void PopulateTotemCustomImages(dynamic totemMedia, dynamic totemConfig)
        {
            if (totemMedia.customImages == null)
            {
                return;
            }

            // Each entry is turned into a plain dictionary so the config holds its own copy rather
            // than tokens still tied to the media document.
            var customImages = new List<Dictionary<string, object>>();
            foreach (var image in totemMedia.customImages)
            {
                customImages.Add(image.ToObject<Dictionary<string, object>>());
            }

            totemConfig.customImages = customImages;
        }

        /// <summary>
        /// Resolve the appropriate optionDisplaySetting: if the media has an
        /// optionDisplaySetting with a value, use it; otherwise default to "SCROLL".
        /// </summary>
        private object ResolveOptionDisplaySetting(dynamic totemMedia)
        {
            // Both checks are needed: a missing property gives null, and a present JSON null gives
            // a token whose Value is null.
            if (totemMedia.optionDisplaySetting != null && totemMedia.optionDisplaySetting.Value != null)
            {
                dynamic setting = totemMedia.optionDisplaySetting.Value;
                return setting;
            }

            return "SCROLL";
        }

        /// <summary>
        /// Write the totem config out.
        /// </summary>
        private void WriteTotemConfig(string totemConfigPath, dynamic totemConfig)
        {
            string json = JsonConvert.SerializeObject(totemConfig);
            // UTF8Encoding built this way writes no byte order mark, so the file starts directly
            // with the JSON.
            File.WriteAllBytes(totemConfigPath, new UTF8Encoding().GetBytes(json));
        }

        private static void AddTotemImage(Dictionary<string, List<string>> imagesByHash, string imageHash, string imageName)
        {
            // Several names can share one hash; the list keeps every name in insertion order,
            // duplicates included.
            if (!imagesByHash.ContainsKey(imageHash))
            {
                imagesByHash[imageHash] = new List<string>();
            }

            imagesByHash[imageHash].Add(imageName);
        }

        private static string PrefixWithSuiImages(string imageName)
        {
            // Idempotent: a name already starting with the prefix is returned unchanged, so it is
            // never prefixed twice.
            if (!imageName.StartsWith(SuiImagesPrefix))
            {
                return SuiImagesPrefix + imageName;
            }

            return imageName;
        }

        private string ImageManifestPath => Path.Combine(baseDir, "image-manifest.json");

        /// <summary>
        /// Reads the image manifest from disk.
        /// </summary>
        /// <returns>A populated ImageManifest object, or an empty one if no manifest has been written, or a corrupted manifest is detected.</returns>
        private ImageManifest LoadImageManifest()
        {
            try
            {
                if (File.Exists(ImageManifestPath))
                {
                    ImageManifest c = JsonConvert.DeserializeObject<ImageManifest>(
                        File.ReadAllText(ImageManifestPath));
                    if (c != null)
                    {
                        // A manifest whose JSON lacks Images comes back with a null map; replacing
                        // it lets callers use TryGetValue without a null check.
                        c.Images = c.Images ?? new Dictionary<string, string>();
                        return c;
                    }
                }
            }
            catch(Exception e)
            {
                AppLogger.Error("Failed to read image manifest - starting empty", e);
            }

            // Reached when the file is absent, deserializes to null, or throws; every image then
            // looks unrecorded and is rewritten.
            return new ImageManifest();
        }

        /// <summary>
        /// Writes the manifest out to disk.
        /// </summary>
        /// <param name="manifest">manifest to write.</param>
        private void SaveImageManifest(ImageManifest manifest)
        {
            try
            {
                File.WriteAllText(ImageManifestPath, JsonConvert.SerializeObject(manifest));
            }
            catch (Exception e)
            {
                // A failed save is only logged, so the next load may hold stale hashes or none,
                // which at worst forces rewrites.
                AppLogger.Error("Failed to write image manifest", e);
            }
        }

        /// <summary>
        /// Removes all product (PRT*) and navigation (NAV*) images from the image
        /// directory, if it exists.
        /// </summary>
        private void DeleteAllProductAndNavigationImages()
        {
            DirectoryInfo dir = new DirectoryInfo(imagesDir);
            if (!dir.Exists)
            {
                return;
            }

            // The patterns match by name prefix, so any file starting with PRT or NAV is deleted,
            // not only images; a file matching both is visited twice.
            foreach (FileInfo file in new[] { "PRT*", "NAV*" }
                .SelectMany(dir.EnumerateFiles))
            {
                // Delete throws on a locked file and stops the loop, leaving later matches in
                // place.
                file.Delete();
            }
        }

        /// <summary>
        /// Deletes the legacy ".imageCache" directory from any previous revision of the
        /// tool. It is no longer used.
        /// </summary>
        private void DeleteLegacyImageCache()
        {
            string legacyCacheDir = Path.Combine(baseDir, ".imageCache");
            if (!Directory.Exists(legacyCacheDir))
            {
                return;
            }

            try
            {
                // Recursive delete removes all contents; a failure is logged and the directory is
                // left as is.
                Directory.Delete(legacyCacheDir, recursive: true);
                AppLogger.Info("Removed legacy image cache (.imageCache)");
            }
            catch (Exception e)
            {
                AppLogger.Error("Failed to remove legacy image cache (.imageCache)", e);
            }
        }

        /// <summary>
        /// Determines whether an image file on disk is missing or is not reflected in the
        /// manifest with the expected hash.
        /// </summary>
        private bool ImageNeedsWrite(ImageManifest manifest, string file, string expectedHash)
        {
            // A file absent from disk always needs writing, whatever the manifest says about it.
            if (!File.Exists(Path.Combine(imagesDir, file)))
            {
                return true;
            }

            // Redraws the file when the manifest has no entry for it or records a different hash,
            // even if the file exists, so files written outside the manifest are replaced.
            return !manifest.Images.TryGetValue(file, out var manifestHash) || manifestHash != expectedHash;
        }
    }
}
