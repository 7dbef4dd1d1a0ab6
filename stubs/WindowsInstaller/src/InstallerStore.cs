// Stand-in for the WiX DTF API Microsoft.Deployment.WindowsInstaller (Windows Installer, msi.dll):
// the machine's Windows Installer database of installed products and applied patches, kept in the
// text file "installer.txt" in the folder that the environment variable SYRIVO_MSI_STORE names
// (default: <common application data>/SYRIVO/WindowsInstaller). One entry a line, fields separated
// by blanks, '#' starts a comment line:
//   product {ProductCode} {UpgradeCode} Version Product name (rest of the line)
//   patch {PatchCode} {ProductCode}
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal sealed class InstallerStore
    {
        /// <summary>The environment variable that names the folder of the store file.</summary>
        internal const string FOLDER_VARIABLE = "SYRIVO_MSI_STORE";

        internal const string FILE_NAME = "installer.txt";

        private static readonly char[] Blanks = { ' ', '\t' };

        private InstallerStore()
        {
            this.Products = new List<ProductEntry>();
            this.Patches = new List<PatchEntry>();
        }

        internal List<ProductEntry> Products { get; private set; }

        internal List<PatchEntry> Patches { get; private set; }

        /// <summary>Gets the full path of the store file (read anew on each call).</summary>
        internal static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FOLDER_VARIABLE);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SYRIVO", "WindowsInstaller");
                }
                return Path.Combine(folder, FILE_NAME);
            }
        }

        /// <summary>Reads the store file; a missing file is an empty store (nothing installed).</summary>
        internal static InstallerStore Load()
        {
            var store = new InstallerStore();
            var path = FilePath;
            if (!File.Exists(path))
            {
                return store;
            }
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                var fields = line.Split(Blanks, 5, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    store.Add(fields);
                }
                catch (FormatException)
                {
                    throw Corrupt(path, line);
                }
                catch (ArgumentException)
                {
                    throw Corrupt(path, line);
                }
            }
            return store;
        }

        private static InstallerException Corrupt(string path, string line)
        {
            return new InstallerException(1610, "The configuration data for this product is corrupt: " + path + ": " + line);
        }

        private void Add(string[] fields)
        {
            if (fields[0] == "product" && fields.Length >= 4)
            {
                this.Products.Add(new ProductEntry
                {
                    ProductCode = new Guid(fields[1]),
                    UpgradeCode = new Guid(fields[2]),
                    Version = new Version(fields[3]),
                    Name = fields.Length > 4 ? fields[4].Trim() : string.Empty,
                });
            }
            else if (fields[0] == "patch" && fields.Length >= 3)
            {
                this.Patches.Add(new PatchEntry { PatchCode = new Guid(fields[1]), ProductCode = new Guid(fields[2]) });
            }
            else
            {
                throw new FormatException();
            }
        }

        /// <summary>Writes the store file, creating its folder.</summary>
        internal void Save()
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = this.Products.Select(p => string.Join(" ", "product", Braced(p.ProductCode), Braced(p.UpgradeCode), p.Version, p.Name))
                .Concat(this.Patches.Select(p => string.Join(" ", "patch", Braced(p.PatchCode), Braced(p.ProductCode))));
            File.WriteAllLines(path, lines);
        }

        /// <summary>Gives the code in the Windows Installer form "{XXXXXXXX-XXXX-...}".</summary>
        internal static string Braced(Guid code)
        {
            return code.ToString("B").ToUpperInvariant();
        }

        internal sealed class ProductEntry
        {
            internal Guid ProductCode;
            internal Guid UpgradeCode;
            internal Version Version;
            internal string Name;
        }

        internal sealed class PatchEntry
        {
            internal Guid PatchCode;
            internal Guid ProductCode;
        }
    }
}
