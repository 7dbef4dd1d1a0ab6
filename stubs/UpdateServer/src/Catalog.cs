// Stand-in for the update web service (IBTUpdateCheckDienst): the catalog it answers from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SYRIVO.Setup.Updater.Data;

namespace UpdateServer
{
    /// <summary>
    /// The products, patches and bundles the server offers, read from an xml file:
    /// <code>
    /// &lt;Catalog&gt;
    ///   &lt;Product UpgradeCode="{...}" Name="..."&gt;
    ///     &lt;Patch Id="{...}" PackageCode="{...}" Version="1.0.1" File="a.msp" DisplayName="..." Information="..." CommandLine="..." /&gt;
    ///   &lt;/Product&gt;
    ///   &lt;Bundle UpgradeCode="{...}" Name="..."&gt;
    ///     &lt;Setup Id="{...}" Version="2.0.0" Type="Full|Upgrade" File="b.exe" DisplayName="..." /&gt;
    ///   &lt;/Bundle&gt;
    /// &lt;/Catalog&gt;
    /// </code>
    /// File names are relative to the catalog's folder; the files are served under FileBaseUrl,
    /// and their size and SHA1 hash are computed from the files when the catalog is read.
    /// </summary>
    public sealed class Catalog
    {
        private readonly List<Family> _products = new List<Family>();
        private readonly List<Family> _bundles = new List<Family>();

        /// <summary>
        /// Reads the catalog file.
        /// </summary>
        /// <param name="path">The catalog file.</param>
        /// <param name="fileBaseUrl">The address the catalog's files are served under (ending with '/').</param>
        public Catalog(string path, Uri fileBaseUrl)
        {
            FileFolder = Path.GetDirectoryName(Path.GetFullPath(path));
            XElement root = XDocument.Load(path).Root;
            _products.AddRange(root.Elements("Product").Select(e => new Family(e, "Patch", FileFolder, fileBaseUrl)));
            _bundles.AddRange(root.Elements("Bundle").Select(e => new Family(e, "Setup", FileFolder, fileBaseUrl)));
        }

        /// <summary>
        /// Gets the folder the catalog's files are in.
        /// </summary>
        public string FileFolder { get; private set; }

        /// <summary>
        /// All upgrade codes of the catalog's products and bundles.
        /// </summary>
        public List<Guid> GetUpgradeCodes()
        {
            return _products.Concat(_bundles).Select(f => f.UpgradeCode).Distinct().ToList();
        }

        /// <summary>
        /// For each installed product: the catalog's patches newer than its version and not
        /// installed yet, and the catalog's bundle setups newer than its version.
        /// </summary>
        public UpdateCollection CheckVersion(IEnumerable<Product> installedProducts)
        {
            var updates = new UpdateCollection { Bundles = new BundleCollection(), Products = new CheckedProductCollection() };
            foreach (Product installed in installedProducts ?? Enumerable.Empty<Product>())
            {
                VersionType version = installed.CurrentVersion ?? new VersionType();
                Family product = _products.FirstOrDefault(f => f.UpgradeCode == installed.UpgradeCode);
                if (product != null)
                {
                    var installedPatches = new HashSet<Guid>((installed.Packages ?? new PatchCollection()).OfType<Patch>().Select(p => p.PackageCode));
                    Guid productCode = (installed.Packages ?? new PatchCollection()).OfType<MajorUpgrade>().Select(m => m.ProductCode).FirstOrDefault();
                    var checkedProduct = new Product { DisplayName = installed.DisplayName, UpgradeCode = installed.UpgradeCode, CurrentVersion = version };
                    foreach (Entry entry in product.Entries.Where(e => e.Version.CompareTo(version) > 0 && !installedPatches.Contains(e.PackageCode)))
                    {
                        checkedProduct.Packages.Add(entry.ToPatch(productCode));
                    }
                    if (checkedProduct.Packages.Count > 0)
                    {
                        updates.Products.Add(checkedProduct);
                    }
                }

                Family bundle = _bundles.FirstOrDefault(f => f.UpgradeCode == installed.UpgradeCode);
                if (bundle != null)
                {
                    var installedBundle = new Bundle { Id = installed.UpgradeCode, DisplayName = installed.DisplayName, Version = version, Type = BundleType.Full };
                    installedBundle.Descendants.AddRange(bundle.Entries.Where(e => e.Version.CompareTo(version) > 0).Select(e => e.ToBundle()));
                    if (installedBundle.Descendants.Count > 0)
                    {
                        updates.Bundles.Add(installedBundle);
                    }
                }
            }
            return updates;
        }

        /// <summary>
        /// A product or bundle of the catalog with its patches or setups.
        /// </summary>
        private sealed class Family
        {
            public Family(XElement element, string entryName, string folder, Uri fileBaseUrl)
            {
                UpgradeCode = new Guid((string)element.Attribute("UpgradeCode"));
                Entries = element.Elements(entryName).Select(e => new Entry(e, folder, fileBaseUrl)).ToList();
            }

            public Guid UpgradeCode { get; private set; }

            public List<Entry> Entries { get; private set; }
        }

        /// <summary>
        /// A patch or bundle setup of the catalog and its file.
        /// </summary>
        private sealed class Entry
        {
            private readonly XElement _element;
            private readonly Uri _url;
            private readonly int _size;
            private readonly byte[] _hash;

            public Entry(XElement element, string folder, Uri fileBaseUrl)
            {
                _element = element;
                Version = new VersionType((string)element.Attribute("Version"));
                string file = (string)element.Attribute("File");
                string path = Path.Combine(folder, file);
                _url = new Uri(fileBaseUrl, Uri.EscapeDataString(file));
                _size = (int)new FileInfo(path).Length;
                _hash = Security.HashFile(path);
            }

            public VersionType Version { get; private set; }

            public Guid PackageCode
            {
                get { return Attribute("PackageCode") == null ? Guid.Empty : new Guid(Attribute("PackageCode")); }
            }

            private string Attribute(string name)
            {
                return (string)_element.Attribute(name);
            }

            private DownloadFile Download()
            {
                return new DownloadFile(_url, 0, _size, _hash);
            }

            public Patch ToPatch(Guid productCode)
            {
                return new Patch
                {
                    Id = new Guid(Attribute("Id")),
                    PackageCode = PackageCode,
                    ProductCode = productCode,
                    Version = Version,
                    RequestDownload = Download(),
                    DisplayName = Attribute("DisplayName"),
                    Information = Attribute("Information"),
                    CommandLine = Attribute("CommandLine"),
                };
            }

            public Bundle ToBundle()
            {
                return new Bundle
                {
                    Id = new Guid(Attribute("Id")),
                    DisplayName = Attribute("DisplayName"),
                    Version = Version,
                    Type = (BundleType)Enum.Parse(typeof(BundleType), Attribute("Type") ?? "Full"),
                    Download = Download(),
                };
            }
        }
    }
}
