/*
 * Tests two plugin-side helpers: the XML message builder, called once with arguments and once with
 * properties, and the localization singleton, which reads strings from a culture resource file
 * under a temporary folder. The localization test sets static settings first, then takes the
 * shared instance. It closes that instance and asks for it again so a rewritten file is read anew.
 */
using System;
using System.IO;
using System.Resources;
using IWWPluginInterfaces;
using WWInstaller;
using Xunit;

namespace Tests
{
    public class PluginInterfacesTests
    {
        /// <summary>
        /// Both message tests compare against this one string, so the argument and property forms
        /// must give identical output. The ampersand in "long &amp; text" is expected as &amp;amp;,
        /// so values are XML-escaped, and the element order is fixed.
        /// </summary>
        private const string Expected =
            "<Product><ProductName>Product</ProductName><Feature><FeatureName>Feature</FeatureName>" +
            "<UserName>user</UserName><LongMessage>long &amp; text</LongMessage><Time>12:00</Time>" +
            "<ShortMessage>short</ShortMessage><Action>act</Action><MessageType>Info</MessageType></Feature></Product>";

        [Fact]
        public void CreateXmlMessageBuildsTheMessageFromArguments()
        {
            var message = new CreateMessage("Product", "Feature");

            Assert.Equal(Expected, message.CreateXmlMessage("user", "long & text", "12:00", "short", "act", MessageType.Info));
        }

        [Fact]
        public void CreateXmlMessageBuildsTheMessageFromProperties()
        {
            var message = new CreateMessage("Product", "Feature")
            {
                MsgUser = "user",
                MsgLongMsg = "long & text",
                MsgTime = "12:00",
                MsgShortMsg = "short",
                MsgAction = "act",
                MsgMessageType = MessageType.Info
            };

            Assert.Equal(Expected, message.CreateXmlMessage());
        }

        [Fact]
        public void LocalizationSupportReadsTheCultureResourceFile()
        {
            // A fresh GUID folder keeps runs from reading or deleting each other's files.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var cultureFolder = Path.Combine(folder, "Lang", "de-DE");
            Directory.CreateDirectory(cultureFolder);
            // The file sits at folder/Lang/de-DE/Setup.de-DE.resx. With the settings below
            // (folder/Setup.dll, "Setup", "de-DE"), the test expects the lookup to resolve to
            // exactly this path, taken from the folder of resourceFilePath.
            using (var writer = new ResXResourceWriter(Path.Combine(cultureFolder, "Setup.de-DE.resx")))
            {
                writer.AddResource("Greeting", "Hallo");
            }

            // These are static and feed the shared instance, so they must be set before
            // GetLocalizationSupportInstance is called.
            LocalizationSupport.resourceFilePath = Path.Combine(folder, "Setup.dll");
            LocalizationSupport.AssemblyName = "Setup";
            LocalizationSupport.Culture = "de-DE";
            var localization = LocalizationSupport.GetLocalizationSupportInstance();
            try
            {
                Assert.Equal("Hallo", localization.GetLocalizedString("Greeting"));
                // An unknown key gives an empty string, not null or an exception.
                Assert.Equal(string.Empty, localization.GetLocalizedString("Missing"));

                // Closed and asked for again, the instance reads the same file afresh.
                localization.CloseResources();
                LocalizationSupport.CloseLocalizationInstance();
                using (var writer = new ResXResourceWriter(Path.Combine(cultureFolder, "Setup.de-DE.resx")))
                {
                    writer.AddResource("Greeting", "Guten Tag");
                }

                localization = LocalizationSupport.GetLocalizationSupportInstance();
                Assert.Equal("Guten Tag", localization.GetLocalizedString("Greeting"));
            }
            finally
            {
                // Runs even when an assertion fails, so the shared instance does not carry into
                // other tests and its resources are closed before the folder is deleted.
                localization.CloseResources();
                LocalizationSupport.CloseLocalizationInstance();
                Directory.Delete(folder, true);
            }
        }
    }
}
