/*
 * Finds downloadable product files in an S3 bucket. The constructor validates the bucket and the
 * scheme, then derives the bucket listing URI and a products.json manifest URI at its root. Load
 * must succeed before any lookup; it reads the bucket's XML listing into S3BucketItems and the
 * manifest into StoreProducts. A lookup finds the ProductFile for a product, platform and
 * extension, turns its search term into a regex, and filters item names with it, picking the
 * highest release version or an exact version. SemanticVerParser extracts and compares the X.Y.Z
 * versions found in item names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Pridanor.Agent.Core.Extensions;
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json;
using static System.String;

namespace Pridanor.Agent.Core.Store
{
    public class ProductStore
    {
        private static string[] validUriSchemes = new[] { "http", "https", "http:", "https:" };
        private ISessionContext sessionContext;
        private const string amazonS3BaseUrl = "s3.amazonaws.com";
        private const string productManifest = "products.json";
        /// <summary>
        /// Matches the first digit triple in a name, for example "2.10.3" inside "tool-2.10.3.msi".
        /// </summary>
        private const string semanticVersionSearch = @"\d+\.\d+\.\d+";
        private ILogger logger;

        public List<StoreProduct> StoreProducts { get; set; }
        public List<S3BucketItem> S3BucketItems { get; private set; }
        public Uri S3BucketUri { get; private set; }
        public Uri ProductManifestUri { get; private set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Throws ArgumentException for a blank or invalid bucket name, or for a scheme other than
        /// http/https. The context must be non-null, since its Logger is read right away.
        /// </summary>
        public ProductStore (string s3Bucket, string urlScheme, ISessionContext context)
        {
            s3Bucket.ThrowOnNullOrWhiteSpace(() => s3Bucket);
            s3Bucket.ThrowOnInvalidS3Bucket(() => s3Bucket);
            urlScheme.ThrowOnNullOrWhiteSpace(() => urlScheme);

            if (!validUriSchemes.Contains(urlScheme.Split(':').First()))
            {
                throw new ArgumentException("only 'http' or 'https' is valid", nameof(urlScheme));
            }

            sessionContext = context;
            logger = context.Logger;

            InitUris(urlScheme, s3Bucket);
            InitCollections();
        }

        /// <summary>
        /// Fetches the listing, then the manifest, which is requested only if the listing fetch
        /// succeeded. A fetch failure is logged, resets both collections and returns false. A parse
        /// exception from either step propagates to the caller.
        /// </summary>
        public bool Load()
        {
            string contents;

            if (TryGetURLContents(S3BucketUri, out contents))
            {
                S3BucketItems = ParseBucketItemsFromXml(contents);

                if (TryGetURLContents(ProductManifestUri, out contents))
                {
                    StoreProducts = ParseProductsFromJson(contents);
                    IsLoaded = true;
                    return true;
                }
            }

            InitCollections();
            return false;
        }

        /// <summary>
        /// Requires a prior successful Load. Returns the highest-versioned release item matching
        /// the product's file pattern, or null when there is no matching file entry or no release
        /// item matches.
        /// </summary>
        public S3BucketItem GetBucketItemLatest(string productName, string platform, string extension)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException(
                    "store must first be successfully loaded with method Load()"
                );
            }

            productName.ThrowOnNullOrWhiteSpace(() => productName);
            platform.ThrowOnNullOrWhiteSpace(() => platform);
            extension.ThrowOnNullOrWhiteSpace(() => extension);

            var file = GetProductFile(productName, platform, extension);
            return GetLatestBucketItem(file);
        }

        /// <summary>
        /// Unlike GetBucketItemLatest, this validates the arguments before checking IsLoaded. The
        /// escaped version is placed into the search pattern, so only names containing that exact
        /// version match, and more than one match throws.
        /// </summary>
        public S3BucketItem GetBucketItemByVersion(string productName, string platform, string extension, string version)
        {
            productName.ThrowOnNullOrWhiteSpace(() => productName);
            platform.ThrowOnNullOrWhiteSpace(() => platform);
            extension.ThrowOnNullOrWhiteSpace(() => extension);
            version.ThrowOnNullOrWhiteSpace(() => version);

            if (!IsLoaded)
            {
                throw new InvalidOperationException(
                    "store must first be successfully loaded with method Load()"
                );
            }

            // Validity comes from System.Version parsing; for example, "1.2.3" passes and "v1.2"
            // fails.
            if (!SemanticVerParser.IsValidVersion(version))
            {
                throw new ArgumentException("expected format 'X.X.X'", nameof(version));
            }

            var versionNumbers = version.Split('.');
            var productFile = GetProductFile(productName, platform, extension);

            if (productFile == null)
            {
                return null;
            }

            var exp = GetFileSearchExp(productFile, version);
            var foundItems = FindBucketItems(exp);

            //versions must match exactly, so if multiple results found, throw invalid state exception
            if (foundItems.Count > 1)
            {
                throw new Exception("unexpected match of multiple bucket items");
            }

            return foundItems.Count == 1 ? foundItems[0] : null;
        }

        /// <summary>
        /// A bucket name without a dot gets the S3 host suffix appended, so "mybucket" becomes
        /// "mybucket.s3.amazonaws.com"; a dotted name is used as the whole host. The manifest URI
        /// is then resolved against the bucket root, giving root/products.json.
        /// </summary>
        private void InitUris(string urlScheme, string bucketName)
        {
            var host = bucketName.Trim();
            if (!bucketName.Contains("."))
            {
                host += "." + amazonS3BaseUrl;
            }
            var bucketStrBuilder = new UriBuilder(urlScheme, host);
            S3BucketUri = bucketStrBuilder.Uri;
            ProductManifestUri = new Uri(S3BucketUri, productManifest);
        }

        private void InitCollections()
        {
            StoreProducts = new List<StoreProduct>();
            S3BucketItems = new List<S3BucketItem>();
        }

        /// <summary>
        /// Any exception from the request is logged and turned into false, and content stays null
        /// in that case.
        /// </summary>
        private bool TryGetURLContents(Uri url, out string content)
        {
            content = null;

            try
            {
                var request = new WebRequestHelper();
                request.RunRequestSynchronous(url, sessionContext, true);
                content = request.ResponseData;
            }
            catch (Exception exception)
            {
                logger.WriteError($"Unable to retrieve content from url: {url}.", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans every product and file without stopping early, so when several entries match, the
        /// last one wins. Products with no files are skipped, and matching uses case-sensitive
        /// string equality.
        /// </summary>
        private ProductFile GetProductFile(string productName, string platform, string extension)
        {
            ProductFile productFile = null;

            for (var i = 0; i < StoreProducts.Count; i++)
            {
                var product = StoreProducts[i];

                // find the product by product name
                if (product.Name != productName || product.Files == null || product.Files.Length == 0)
                {
                    continue;
                }

                for (var j = 0; j < product.Files.Length; j++)
                {
                    var productItem = product.Files[j];

                    if (productItem.Platform == platform && productItem.Extension == extension)
                    {
                        productFile = productItem;
                    }
                }
            }

            return productFile;
        }

        /// <summary>
        /// Keeps the item whose Version is strictly greater than the best so far, starting from
        /// 0.0.0. Ties keep the earlier item, and items with a null Version (pre-release or
        /// unversioned) are ignored. For example, 1.2.0, 1.10.0 and 1.9.5 yield 1.10.0, because the
        /// comparison is numeric per component.
        /// </summary>
        private S3BucketItem GetLatestBucketItem(ProductFile productFile)
        {
            if (productFile.IsNull())
            {
                return null;
            }

            var exp = new Regex(semanticVersionSearch);

            S3BucketItem latestBucketItem = null;
            var latestVersion = "0.0.0";

            var expression = GetFileSearchExp(productFile);
            var foundItems = FindBucketItems(expression);

            for (var i = 0; i < foundItems.Count; i++)
            {
                var itemVersion = foundItems[i].Version;
                if (itemVersion != null && SemanticVerParser.VersionCompare(itemVersion, latestVersion) == 1)
                {
                    latestVersion = itemVersion;
                    latestBucketItem = foundItems[i];
                }
            }

            return latestBucketItem;
        }

        private List<S3BucketItem> FindBucketItems(Regex searchExp)
        {
            var foundItems = new List<S3BucketItem>();

            for (var i = 0; i < S3BucketItems.Count; i++)
            {
                var item = S3BucketItems[i];

                if (searchExp.IsMatch(item.Name))
                {
                    foundItems.Add(item);
                }
            }

            return foundItems;
        }

        /// <summary>
        /// Builds the pattern folder/term\.extension$, replacing [VERSION] in the term with the
        /// dot-escaped exact version or the generic X.Y.Z pattern. For example, folder "win", term
        /// "app-[VERSION]", extension "msi" and version "1.2.3" give win/app-1\.2\.3\.msi$. Only
        /// the end is anchored, so any key ending in that text matches.
        /// </summary>
        private static Regex GetFileSearchExp(ProductFile file, string version = null)
        {
            var semVer = version != null ? version.Replace(".", @"\.") : semanticVersionSearch;
            var searchTerm = file.SearchTerm.Replace("[VERSION]", semVer);
            searchTerm = file.Folder + "/" + searchTerm + @"\." + file.Extension + "$";
            var searchExp = new Regex(searchTerm);
            return searchExp;
        }

        #region Supporting ParseBucketItemsFromXml()

        /// <summary>
        /// Parses an S3 list-objects XML response: each Contents element becomes one S3BucketItem
        /// with its size, key and last-modified text. Each Contents node is reloaded as its own
        /// document, so the tag lookups below see only that item's children.
        /// </summary>
        private List<S3BucketItem> ParseBucketItemsFromXml(string bucketXml)
        {
            var bucketEndPoint = new System.Xml.XmlDocument();
            bucketEndPoint.LoadXml(bucketXml);

            var content = bucketEndPoint.GetElementsByTagName("Contents");
            var result = new List<S3BucketItem>();

            for (var i = 0; i < content.Count; i++)
            {
                var item = content.Item(i);

                var contentXml = new System.Xml.XmlDocument();
                contentXml.LoadXml(item.OuterXml);

                var bucketItem = new S3BucketItem();
                result.Add(bucketItem);
                bucketItem.Size = contentXml.GetElementsByTagName("Size").Item(0).InnerText;
                bucketItem.Name = contentXml.GetElementsByTagName("Key").Item(0).InnerText;
                bucketItem.LastModified = contentXml.GetElementsByTagName("LastModified").Item(0).InnerText;
                // S3BucketUri's string form ends in "/", so appending the key yields root/key.
                bucketItem.Link = S3BucketUri + bucketItem.Name;
                // Null for pre-release or unversioned keys, which leaves them out of
                // latest-version selection.
                bucketItem.Version = SemanticVerParser.GetReleaseVersion(bucketItem.Name);
            }

            result.Sort(BucketItemsCompare);

            return result;
        }

        #endregion

        #region Supporting ParseProductsFromJson()

        /// <summary>
        /// Deserializes the manifest as a JSON array of StoreProduct. A blank manifest throws, and
        /// any Json.NET failure is rethrown as a plain Exception carrying the original message;
        /// Load lets both propagate rather than returning false.
        /// </summary>
        private static List<StoreProduct> ParseProductsFromJson(string productsJson)
        {
            productsJson.ThrowOnNullOrWhiteSpace(() => productsJson);

            var result = new List<StoreProduct>();

            if (productsJson.IsNullOrWhiteSpace())
            {
                return result;
            }

            try
            {
                var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                result = JsonConvert.DeserializeObject<StoreProduct[]>(productsJson).ToList();
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format($"error while parsing product manifest. " + exception.Message));
            }

            return result;
        }

        #endregion

        #region Support Sorting by Bucket Item Name

        private static int BucketItemsCompare(S3BucketItem fileA, S3BucketItem fileB)
        {
            if (fileA.Name.CompareTo(fileB.Name) < 1)
            {
                return 1;
            }
            else if (fileA.Name.CompareTo(fileB.Name) > 1)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        #endregion

    }

    /// <summary>
    /// Helper class with function for parsing semantic versions and comparing against other semantic versions
    /// </summary>
    public static class SemanticVerParser
    {
        private const string semanticVersionSearch = @"\d+\.\d+\.\d+";
        private static Regex versionSearchExp = new Regex(semanticVersionSearch);

        /// <summary>
        /// parses a release version from the file
        /// </summary>
        /// <param name="fileName">fileName to search in.</param>
        /// <returns>release version, null if none found</returns>
        public static string GetReleaseVersion(string fileName)
        {
            // A version followed by "-" marks a pre-release and yields null. For example,
            // "app-1.2.0-beta.zip" gives null, while "app-1.2.0.zip" gives "1.2.0".
            if (IsPreRelelase(fileName))
            {
                return null;
            }

            return GetVersion(fileName);
        }

        /// <summary>
        /// Returns true if pre release format is detected ie. v1.0.0-PRE
        /// </summary>
        /// <param name="fileName">file to test</param>
        /// <returns>true if prelease, otherwise false</returns>
        public static bool IsPreRelelase(string fileName)
        {
            if (!IsVersioned(fileName))
            {
                return false;
            }

            // Checks whether the text right after the first X.Y.Z occurrence starts with "-".
            var version = GetVersion(fileName);
            var index = fileName.IndexOf(version) + version.Length;
            return fileName.Substring(index).StartsWith("-");
        }

        /// <summary>
        /// Compares two versions of format "X.X.X"
        /// </summary>
        /// <param name="verA">version A </param>
        /// <param name="verB">version B</param>
        /// <returns>
        /// -1 when Version A is less than Version B, 0 when both are equal, 1 when Version A is greater than Version B
        /// </returns>
        public static int VersionCompare(string verA, string verB)
        {
            verA.ThrowOnNullOrWhiteSpace(() => verA);
            verB.ThrowOnNullOrWhiteSpace(() => verB);

            Version convertedA;
            if (!Version.TryParse(verA, out convertedA))
            {
                throw new ArgumentException("invalid verA");
            }

            Version convertedB;
            if (!Version.TryParse(verB, out convertedB))
            {
                throw new ArgumentException("invalid verB");
            }
            return convertedA.CompareTo(convertedB);
        }

        /// <summary>
        /// Returns true if fully qualified "X.X.X
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsValidVersion(string input)
        {
            if (input.IsNullOrWhiteSpace())
            {
                return false;
            }

            Version converted;
            return Version.TryParse(input, out converted);
        }

        private static string GetVersion(string fileName)
        {
            if (!IsVersioned(fileName))
            {
                return null;
            }
            var match = versionSearchExp.Match(fileName);
            return match.Groups[0].Value;
        }

        private static bool IsVersioned(string fileName)
        {
            return versionSearchExp.IsMatch(fileName);
        }
    }

    /// <summary>
    /// Shape of one products.json entry; Files lists one ProductFile per platform and extension.
    /// </summary>
    public class StoreProduct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ProductFile[] Files { get; set; }
    }

    /// <summary>
    /// SearchTerm is regex text with a [VERSION] placeholder, which GetFileSearchExp combines with
    /// Folder and Extension.
    /// </summary>
    public class ProductFile
    {
        public string Platform { get; set; }
        public string Extension { get; set; }
        public string Folder { get; set; }
        public string SearchTerm { get; set; }
    }

    /// <summary>
    /// Every field holds raw text from the listing, and Version is null for pre-release or
    /// unversioned keys.
    /// </summary>
    public class S3BucketItem
    {
        public string Name { get; set; }
        public string Size { get; set; }
        public string LastModified { get; set; }
        public string Link { get; set; }
        public string Version { get; set; }
    }
}
