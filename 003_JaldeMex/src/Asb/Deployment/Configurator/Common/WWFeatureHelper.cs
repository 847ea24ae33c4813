namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Helpers for configurator features.
    /// </summary>
    public static class WWFeatureHelper
    {
        /// <summary>
        /// Creates a help viewer for the help files under the folder.
        /// </summary>
        public static IHelpViewer CreateHelpViewer(string helpFolder)
        {
            return new HelpViewer(helpFolder);
        }

        /// <summary>
        /// Opens a topic such as "file.chm::/topic.htm" in the help viewer program; Process.Start
        /// throws Win32Exception when the viewer can't be started.
        /// </summary>
        private sealed class HelpViewer : IHelpViewer
        {
            private const string HelpViewerProgram = "hh.exe";
            private readonly string helpFolder;

            public HelpViewer(string helpFolder)
            {
                this.helpFolder = helpFolder;
            }

            public void ShowHelp(string topicKey)
            {
                Process.Start(HelpViewerProgram, Path.Combine(this.helpFolder, topicKey));
            }
        }
    }
}
