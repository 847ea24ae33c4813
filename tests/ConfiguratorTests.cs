/*
 * xUnit tests for the OPC UA client driver configurator. They cover the feature logger's XML to
 * the host, the view model's page wizard, the certificate option and usage mappings to
 * BouncyCastle values, the making, storing and exporting of client certificates, and the registry
 * and INI lookups. RecordingHost keeps only the last request and its first data argument, so each
 * assertion checks what was sent most recently. The certificate and registry tests write to the
 * LocalMachine stores and to HKLM, need the rights to do so, and undo their changes in finally
 * blocks.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using IWWPluginInterfaces;
using JaldeMex.Asb.Deployment.Certificate.Management;
using JaldeMex.Asb.Deployment.Configurator.Common;
using JaldeMex.Common.TorlerenRegistry;
using JaldeMex.Driver.Configurator.OpcuaClientDriverConfig;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using Xunit;

namespace Tests
{
    public class ConfiguratorTests
    {
        [Fact]
        public void FeatureLoggerSendsEachLineToTheHostAsXml()
        {
            var host = new RecordingHost();
            var logger = new WWFeatureLogger("Product", "Feature") { Host = host };
            logger.WriteLine("long", "short", "act", MessageType.Warning);
            // The logger's request string is an XML document whose Feature element carries the
            // feature name, the current user, the long message and the message type.
            var message = XElement.Parse(host.Request).Element("Feature");
            Assert.Equal("Feature", message.Element("FeatureName").Value);
            Assert.Equal(Environment.UserName, message.Element("UserName").Value);
            Assert.Equal("long", message.Element("LongMessage").Value);
            Assert.Equal("Warning", message.Element("MessageType").Value);
        }

        /// <summary>
        /// The view model is joined to the logger and the host as the feature joins them. Its
        /// lists are set as InitializeModel sets them, since that method names WPF types.
        /// </summary>
        [Fact]
        public void WizardRefusesSkipsAndAsksTheHostForItsConfigureButton()
        {
            var host = new RecordingHost();
            var logger = new WWFeatureLogger(Constants.TorlerenScadaProductName, "OPC UA Client Driver") { Host = host };
            var viewModel = new OpcuaClientDriverConfigViewModel(logger) { Host = host };
            var type = typeof(OpcuaClientDriverConfigViewModel);
            // The setters are reached by reflection; with these orders, mode index 0 is "None" and
            // index 1 is "SignAndEncrypt".
            type.GetProperty("SecurityPolicies").SetValue(viewModel, new ObservableCollection<string> { "None", "Basic256", "Basic128Rsa15", "Basic256Sha256", "Aes128Sha256RsaOaep", "Aes256Sha256RsaPss" });
            type.GetProperty("SecurityModes").SetValue(viewModel, new ObservableCollection<string> { "None", "SignAndEncrypt", "Sign" });
            type.GetProperty("SecuritySettings").SetValue(viewModel, new ObservableCollection<OpcuaSecuritySettings>());

            // Without a settings name, moving to page 1 is refused: the index stays 0 and an
            // Error-type message goes to the host.
            viewModel.SelectedPageIndex = 1;
            Assert.Equal(0, viewModel.SelectedPageIndex);
            Assert.Equal("Error", XElement.Parse(host.Request).Element("Feature").Element("MessageType").Value);

            viewModel.NewSettingsName = "Plant";
            viewModel.SelectedPageIndex = 1;
            Assert.Equal(1, viewModel.SelectedPageIndex);

            // With mode "None", the request for page 3 is expected to land on page 5, the last of
            // the six pages that IsPageSelected reports.
            viewModel.SelectedSecurityModeIndex = 0;
            viewModel.SelectedPageIndex = 2;
            viewModel.SelectedPageIndex = 3;
            Assert.Equal(5, viewModel.SelectedPageIndex);
            Assert.Equal(new[] { false, false, false, false, false, true }, viewModel.IsPageSelected);
            // On the last page the host is asked to enable its configure button, with "true" as
            // the first data argument.
            Assert.Equal("setconfigurebuttonenabled", host.Request);
            Assert.Equal("true", host.Data1);
            Assert.True(viewModel.ConfigureCommand.CanExecute(null));

            // Asking for page 4 from page 5 is expected to land on page 2, and the host is told
            // "false" for the configure button.
            viewModel.SelectedPageIndex = 4;
            Assert.Equal(2, viewModel.SelectedPageIndex);
            Assert.Equal("false", host.Data1);

            // The labels of the view's Next and Previous buttons.
            Assert.Equal("Next", JaldeMex.Driver.Configurator.OpcuaClientDriverConfig.Properties.Resources.ConfigActionNextPage);
            Assert.Equal("Previous", JaldeMex.Driver.Configurator.OpcuaClientDriverConfig.Properties.Resources.ConfigActionPreviousPage);

            // With security on, picking another client certificate takes its thumbprint.
            var factory = new OpcuaClientCertificateFactory();
            // Two separate self-signed certificates, so index 1 picks a different thumbprint than
            // index 0.
            var certificates = new[] { factory.GetSelfSignedClientCertificate(), factory.GetSelfSignedClientCertificate() };
            type.GetProperty("ClientCertificates").SetValue(viewModel, new ObservableCollection<X509Certificate2>(certificates));
            viewModel.SelectedSecurityModeIndex = 1;
            viewModel.UseConfiguredClientCertificate = true;
            viewModel.SelectedClientCertificateIndex = 1;
            Assert.Equal(certificates[1].Thumbprint, viewModel.ClientCertificateThumbprint);
        }

        [Fact]
        public void CertificateOptionsParseTheSubjectAndGiveBouncyCastleValues()
        {
            // "not a name" does not parse as a distinguished name; ThrowsAny also accepts
            // subclasses of ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => new CertificateAuthorityCreateOptions("not a name", "x"));
            Assert.Equal(KeyPurposeID.IdKPClientAuth, CertificateUsage.ClientAuthentication.KeyPurposeId);
            Assert.Equal(KeyPurposeID.AnyExtendedKeyUsage, CertificateUsage.Any.KeyPurposeId);
            Assert.Equal(KeyUsage.KeyEncipherment, CertificateKeyUsage.KeyEncipherment.KeyUsage.IntValue);
            Assert.Equal(KeyUsage.DigitalSignature, CertificateKeyUsage.DigitalSignature.KeyUsage.IntValue);
            // Any is expected to give exactly the IntValue written here.
            Assert.Equal(0x80ff, CertificateKeyUsage.Any.KeyUsage.IntValue);
            // The default enum value has no mapping, so reading its KeyUsage throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => default(CertificateKeyUsage).KeyUsage);

            // The defaults are expected to hold one alternative name and two usages, so adding one
            // of each gives 2 and 3.
            var options = new OpcuaClientCertificateCreateOptions("Client");
            options.SubjectAlternativeNames = options.SubjectAlternativeNames.Concat(new[] { "urn:other" });
            Assert.Equal(2, options.SubjectAlternativeNames.Count());
            options.Usages = options.Usages.Concat(new[] { CertificateUsage.Any });
            Assert.Equal(3, options.Usages.Count());
        }

        [Fact]
        public void FactoryMakesStoresAndExportsClientCertificates()
        {
            // A fresh GUID in the CA name gives each run its own subject, so certificates left by
            // earlier runs do not match.
            var factory = new OpcuaClientCertificateFactory(
                new CertificateAuthorityCreateOptions("Test CA " + Guid.NewGuid().ToString("N")),
                new OpcuaClientCertificateCreateOptions("Test Client"));
            // GetTempFileName creates an empty file, which each export overwrites.
            var exportFile = Path.GetTempFileName();
            var selfSigned = factory.GetSelfSignedClientCertificate();
            var ca = X509Utilities.CreateSelfSignedCertificate(factory.DefaultCertificateAuthorityOptions, DateTime.Now.AddYears(1));
            var issued = factory.GetCaSignedClientCertificate(ca);
            try
            {
                Assert.True(selfSigned.HasPrivateKey);
                // The self-signed certificate is expected to carry the plain common name as both
                // subject and issuer, and a URL name built from the local host name.
                Assert.Equal("CN=Test Client", selfSigned.Subject);
                Assert.Equal(selfSigned.Subject, selfSigned.Issuer);
                Assert.Equal("urn:" + Dns.GetHostName() + ":Torleren.OPCUA.Client.Driver", selfSigned.GetNameInfo(X509NameType.UrlName, false));
                // Single requires exactly one enhanced key usage extension, which must list the
                // OID given in the next line.
                var usages = selfSigned.Extensions.OfType<X509EnhancedKeyUsageExtension>().Single().EnhancedKeyUsages;
                Assert.Contains(usages.Cast<System.Security.Cryptography.Oid>(), o => o.Value == "1.3.6.1.5.5.7.3.2");
                Assert.Equal(ca.Subject, issued.Issuer);
                Assert.True(issued.HasPrivateKey);

                // The CA is expected to end up in the Root store and the client certificate in My,
                // with the CA not in My.
                factory.AddCertificateToStore(ca);
                factory.AddCertificateToStore(selfSigned);
                Assert.Contains(X509Utilities.FindCertificates(StoreName.Root, StoreLocation.LocalMachine), c => c.Thumbprint == ca.Thumbprint);
                Assert.Contains(X509Utilities.FindCertificates(StoreName.My, StoreLocation.LocalMachine), c => c.Thumbprint == selfSigned.Thumbprint);
                Assert.DoesNotContain(X509Utilities.FindCertificates(StoreName.My, StoreLocation.LocalMachine), c => c.Thumbprint == ca.Thumbprint);

                // Exporting a CA-issued certificate writes the CA's raw bytes, while exporting a
                // self-signed one writes its own bytes.
                factory.ExportCertificateAndCA(issued, exportFile);
                Assert.Equal(ca.RawData, File.ReadAllBytes(exportFile));
                factory.ExportCertificateAndCA(selfSigned, exportFile);
                Assert.Equal(selfSigned.RawData, File.ReadAllBytes(exportFile));
            }
            finally
            {
                // Both stored certificates are removed even when an assertion fails; the issued
                // one was never added to a store.
                Remove(StoreName.Root, ca);
                Remove(StoreName.My, selfSigned);
                File.Delete(exportFile);
            }
        }

        /// <summary>
        /// TorlerenRegistry opens its key once per process, so no other test may use it, or
        /// IniFile, before this one has written the keys.
        /// </summary>
        [Fact]
        public void TorlerenRegistryAndIniFileReadTheHighestVersion()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var iniPath = Path.Combine(folder, "citect.ini");
            // The [Other] section also has a Config key, and [CTEDIT] has a comment line and
            // spaces around '=', so the reader must pick the right section and trim names and
            // values.
            File.WriteAllText(iniPath, "[Other]\nConfig=wrong\n[CTEDIT]\n; comment\nconfig = " + folder + "\nBIN=" + folder + "/bin\n");
            // Records whether SOFTWARE\Torleren already existed, so that cleanup deletes only what
            // this test made.
            var createdTorleren = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Torleren") == null;
            using (var scada = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torleren\SCADA Installs"))
            {
                // Three install keys: "7.10" holds DefaultINIPath directly, "Legacy" is not a
                // version number, and "7.2" holds the bin folder, the OEM project list and a
                // Runtime subkey with the INI path.
                scada.CreateSubKey("7.10").SetValue("DefaultINIPath", "/lower/version.ini");
                scada.CreateSubKey("Legacy").SetValue("DefaultINIPath", "/not/a/version.ini");
                var version = scada.CreateSubKey("7.2");
                version.SetValue("BinFolder", "/torleren/bin");
                version.SetValue("OEMIncludeProjects", "ProjA[1],ProjB");
                version.CreateSubKey("Runtime").SetValue("DefaultINIPath", iniPath);
            }

            try
            {
                // With no version given, both lookups are expected to use key 7.2 over 7.10 and to
                // ignore Legacy.
                Assert.Equal(iniPath, TorlerenRegistry.GetIniPath(null));
                Assert.Equal("/lower/version.ini", TorlerenRegistry.GetIniPath("7.10"));
                Assert.Equal("/torleren/bin", TorlerenRegistry.GetBinFolder(null));
                // Key 7.10 has no BinFolder and key 9.9 does not exist, so each of these lookups
                // throws TorlerenInstallationException.
                Assert.Throws<TorlerenInstallationException>(() => TorlerenRegistry.GetBinFolder("7.10"));
                Assert.Throws<TorlerenInstallationException>(() => TorlerenRegistry.GetIniPath("9.9"));
                Assert.Throws<TorlerenInstallationException>(() => TorlerenRegistry.GetBinFolder("9.9"));
                // "ProjA[1],ProjB" is expected to give ProjA and ProjB with the bracketed part
                // dropped, followed by System and Include; with no OEM value, only System and
                // Include remain.
                Assert.Equal(new[] { "ProjA", "ProjB", "System", "Include" }, TorlerenRegistry.BuildSpecialProjectsList("7.2"));
                Assert.Equal(new[] { "System", "Include" }, TorlerenRegistry.BuildSpecialProjectsList("7.10"));

                // With no path given, IniFile resolves the INI file through the registry, here to
                // 7.2's file.
                var ini = new IniFile();
                Assert.Equal(iniPath, ini.Path);
                // Section and key names match ignoring case, and a missing key reads as an empty
                // string.
                Assert.Equal(folder, ini.IniReadValue("ctedit", "CONFIG"));
                Assert.Equal(folder + "/bin", ini.IniReadValue("CTEDIT", "bin"));
                Assert.Equal(string.Empty, ini.IniReadValue("CTEDIT", "missing"));
            }
            finally
            {
                // Deletes the whole Torleren key if the test created it, and only the SCADA
                // Installs subtree otherwise.
                Registry.LocalMachine.DeleteSubKeyTree(createdTorleren ? @"SOFTWARE\Torleren" : @"SOFTWARE\Torleren\SCADA Installs");
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Opens the LocalMachine store for writing, which needs the same rights as adding to it.
        /// </summary>
        private static void Remove(StoreName storeName, X509Certificate2 certificate)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
            store.Close();
        }

        /// <summary>
        /// Records the last request and its first data argument, and answers every call with an
        /// empty string.
        /// </summary>
        private class RecordingHost : IWWFeatureHost
        {
            public string Request { get; private set; }

            public string Data1 { get; private set; }

            public string GetHostInfo(string request, string data1, string data2)
            {
                this.Request = request;
                this.Data1 = data1;
                return string.Empty;
            }
        }
    }
}
