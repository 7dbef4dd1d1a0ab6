using System;
using System.Collections.Generic;
using System.Configuration;
using SYRIVO.Helper.Common.Configuration;
using SYRIVO.Helper.Common.Diagnostics;
using SYRIVO.Helper.Reflection;
using SYRIVO.Net.Global.Konfiguration;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    /// <summary>Setting type of the entry "TestServer" in tests/App.config (found by its DefaultName).</summary>
    [BT_ConfigurationProperty(DefaultName = "TestServer")]
    public class TestServerKonfiguration : BT_BasisKonfiguration
    {
        [ConfigurationProperty("url")]
        public string Url => (string)this["url"];
    }

    public class KonfigurationTests
    {
        /// <summary>
        /// Runs the check in a fresh AppDomain: BT_Konfiguration looks through the types of every loaded
        /// assembly, and under Mono the WPF assemblies other tests load cannot be looked through.
        /// </summary>
        private static void InFreshDomain(CrossAppDomainDelegate check)
        {
            // Shadow copying gives the domain its own image of Tests.dll: Mono would otherwise add every assembly that
            // the first domain has already resolved from it (e.g. SYRIVO.Helper.Special, which needs WPF) to this one too.
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "true";
            var domain = AppDomain.CreateDomain("Konfiguration", null, setup);
            try
            {
                domain.DoCallBack(() =>
                {
                    // BT_Konfiguration watches the config of AppInfo.ExecutablePath. The test AppDomain has no
                    // entry assembly and Mono has no kernel32 GetModuleFileName, so the path of the test
                    // assembly (whose Tests.dll.config holds the section) is put where AppInfo keeps it.
                    typeof(AppInfo).SetStaticFieldValue("executablePath", typeof(KonfigurationTests).Assembly.Location);
                });
                domain.DoCallBack(check);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void BT_Konfiguration_ReadsItsSectionFromTheAppConfig()
        {
            InFreshDomain(() =>
            {
            Assert.Equal("Basis", BT_Konfiguration.GetKonfiguration("Basis").Name);
            Assert.Equal("http://127.0.0.1:8080/", BT_Konfiguration.GetKonfiguration<TestServerKonfiguration>().Url);
            });
        }

        [Fact]
        public void BT_Konfiguration_UnknownNameOrWrongType_Throws()
        {
            InFreshDomain(() =>
            {
            var error = Assert.Throws<BT_KonfigurationException>(() => BT_Konfiguration.GetKonfiguration("Fehlt"));
            Assert.Contains("'Fehlt'", error.Message);
            error = Assert.Throws<BT_KonfigurationException>(() => BT_Konfiguration.GetKonfiguration<TestServerKonfiguration>("Basis"));
            Assert.Contains(typeof(TestServerKonfiguration).FullName, error.Message);
            });
        }

        [Fact]
        public void BT_BasisKonfigurationCollection_EnumeratesItsEntries_ProxyReadsTheirValues()
        {
            InFreshDomain(() =>
            {
            var konfigurationen = ((BasisConfigurationSection)ConfigurationManager.GetSection("BTNetSection")).Konfigurationen;
            var namen = new List<string>();
            while (namen.Count < 3 && konfigurationen.MoveNext()) namen.Add(konfigurationen.Current.BasisKonfigurationElement.Name);
            Assert.Equal(new[] { "Basis", "TestServer" }, namen);
            Assert.Equal("http://127.0.0.1:8080/", konfigurationen["TestServer"]["url"]);
            });
        }
    }
}
