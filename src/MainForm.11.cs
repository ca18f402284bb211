/*
 * Brings the on-disk product, navigation and totem images in line with the selected store and
 * menu, using a saved manifest that maps each product or navigation file name to the hash it was
 * written from. The sync builds the wanted name-to-hash map and compares it with the manifest to
 * find files to write and to delete. It downloads each needed hash once, writes and removes files,
 * then saves the manifest with the current catalog key. Totem files are not tracked in the
 * manifest and are written whenever their hash was downloaded.
 */
using System.ComponentModel;
using System.Data.SQLite;
using RestSharp;

namespace MenuTester;

public partial class MainForm : Form
{
    private void SyncCatalogImages(RestClient client, Dictionary<string, List<int>> productImagesToDownload, Dictionary<string, List<int>> navigationImagesToDownload, Dictionary<string, List<string>> totemMediaImagesToDownload, BackgroundWorker worker)
    {
        DeleteLegacyImageCache();

        // file name -> hash for everything this catalog needs (several names can share one hash).
        var desired = new Dictionary<string, string>();
        foreach (var entry in productImagesToDownload)
        {
            foreach (var code in entry.Value)
                desired[BuildProductImageName(code)] = entry.Key;
        }
        foreach (var entry in navigationImagesToDownload)
        {
            foreach (var id in entry.Value)
                desired[BuildNavigationImageName(id)] = entry.Key;
        }
        AppLogger.Info($"Images to sync: {productImagesToDownload.Count} product hashes, {navigationImagesToDownload.Count} navigation hashes, {totemMediaImagesToDownload.Count} totem hashes ({desired.Count} product/nav files)");

        var catalogKey = $"{selectedStoreCode}|{selectedMenu}";
        var manifest = LoadImageManifest();
        // Switching store or menu empties the folder and the manifest, so every file is rewritten
        // for the new catalog.
        if (manifest.CatalogKey != catalogKey)
        {
            AppLogger.Info($"Catalog changed (cached '{manifest.CatalogKey ?? "none"}', current '{catalogKey}') - clearing cached images");
            DeleteAllProductAndNavigationImages();
            manifest.Images.Clear();
        }

        var toWrite = desired.Keys.Where(file => ImageNeedsWrite(manifest, file, desired[file])).ToList();
        var toDelete = manifest.Images.Keys.Where(file => !desired.ContainsKey(file)).ToList();
        // Totem hashes are always downloaded, even when their files already exist. Distinct turns
        // a hash shared by several files into one download.
        var hashesToDownload = toWrite.Select(file => desired[file])
            .Concat(totemMediaImagesToDownload.Keys)
            .Distinct().ToList();
        AppLogger.Info($"Image sync: {toWrite.Count} files to (re)write, {toDelete.Count} stale to delete, {hashesToDownload.Count} hashes to download");

        var downloaded = hashesToDownload.Count > 0
            ? DownloadImagesWithRetries(client, hashesToDownload, worker)
            : new Dictionary<string, byte[]>();

        foreach (var file in toWrite)
        {
            // A hash missing from the download result leaves the file unwritten and out of the
            // manifest, so the next sync tries it again.
            if (downloaded.TryGetValue(desired[file], out var bytes))
            {
                File.WriteAllBytes(Path.Combine(imagesDir, file), bytes);
                manifest.Images[file] = desired[file];
            }
        }
        foreach (var file in toDelete)
        {
            var path = Path.Combine(imagesDir, file);
            if (File.Exists(path))
                File.Delete(path);
            manifest.Images.Remove(file);
        }

        foreach (var hash in downloaded.Keys)
            WriteTotemImages(totemMediaImagesToDownload, hash, downloaded[hash]);

        manifest.CatalogKey = catalogKey;
        SaveImageManifest(manifest);
        AppLogger.Info($"Image sync done: {manifest.Images.Count} product/nav images cached for '{catalogKey}'");
    }

    private void WriteTotemImages(Dictionary<string, List<string>> totemImagesByHash, string imageHash, byte[] imageBytes)
    {
        if (!totemImagesByHash.ContainsKey(imageHash))
            return;

        foreach (var destinationName in totemImagesByHash[imageHash])
        {
            var destinationPath = Path.Combine(imagesDir, destinationName);
            // Each destination name is resolved and checked against the images folder first, so a
            // name that resolves outside it, such as one starting with "..", is skipped.
            if (!IsInsideFolder(imagesDir, destinationPath))
            {
                AppLogger.Info($"Skipping totem image '{destinationName}': destination is outside the images folder");
                continue;
            }
            File.WriteAllBytes(destinationPath, imageBytes);
        }
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // An empty folder means the current directory. The trailing separator stops a sibling
        // folder like "images2" from matching "images".
        var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        var prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(path);
        return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    private static string BuildProductImageName(int productCode)
    {
        // Code 42 gives "PRT00000042.png". Codes longer than eight digits are not cut.
        return $"PRT{productCode.ToString().PadLeft(8, '0')}.png";
    }

    private static string BuildNavigationImageName(int navId)
    {
        return $"NAV{navId.ToString().PadLeft(8, '0')}.png";
    }
}
