using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ElleLix.DataStore.Consumer.V3.Extensions;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    ///   Defines the premise for an individual module access control rule.
    /// </summary>
    /// <remarks>An access control rule is defined either as a file name or as a file name and a security token. If the
    ///   security token is omitted then there is an attempt to calculate a token using the Authenticode signature if made available.</remarks>
    public sealed class ModuleAccessRule
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "ModuleAccessRule" /> class.
        /// </summary>
        /// <param name = "commonHostedFileName">Common hosted application file name.</param>
        /// <param name = "libraryFileName">The library file name.</param>
        /// <exception cref = "System.ArgumentNullException">fileName</exception>
        public ModuleAccessRule(string commonHostedFileName, string libraryFileName)
        {
            if (commonHostedFileName == null)
            {
                throw new ArgumentNullException("commonHostedFileName");
            }

            if (libraryFileName == null)
            {
                throw new ArgumentNullException("libraryFileName");
            }

            // Both files must exist because a token is computed from each.
            ThrowHelper.ThrowIfFileNotfound(commonHostedFileName);
            ThrowHelper.ThrowIfFileNotfound(libraryFileName);

            this.CommonHostApplication = commonHostedFileName;
            // Tokens come from the file's Authenticode signature; unsigned files get the empty
            // token.
            this.CommonHostApplicationToken = GetModuleToken(commonHostedFileName);
            this.CommonHostApplicationTokenType = TokenType.Specific;
            this.TargetModule = libraryFileName;
            this.TargetModuleToken = GetModuleToken(libraryFileName);
            this.TargetModuleTokenType = TokenType.Specific;
            // The key must be computed last, because it is built from all the fields set above.
            this.CalculateKey();
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ModuleAccessRule" /> class.
        /// </summary>
        /// <param name = "fileName">The file name.</param>
        /// <exception cref = "System.ArgumentNullException">fileName</exception>
        public ModuleAccessRule(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // The single-file form has no host application, so the key holds only the target
            // module parts.
            ThrowHelper.ThrowIfFileNotfound(fileName);
            this.TargetModule = fileName;
            this.TargetModuleToken = GetModuleToken(fileName);
            this.TargetModuleTokenType = TokenType.Specific;
            this.CalculateKey();
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ModuleAccessRule" /> class.
        /// </summary>
        /// <param name = "commonHostedFileName">Common hosted application file name.</param>
        /// <param name = "commonHostedToken">The common hosted application file module token.</param>
        /// <param name = "libraryFileName">Name of the library file.</param>
        /// <param name = "libraryToken">The library token.</param>
        internal ModuleAccessRule(
            string commonHostedFileName, string commonHostedToken, string libraryFileName, string libraryToken)
            : this(
                commonHostedFileName,
                commonHostedToken,
                TokenType.Specific,
                libraryFileName,
                libraryToken,
                TokenType.Specific)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ModuleAccessRule" /> class.
        /// </summary>
        /// <param name = "commonHostedFileName">Common hosted application file name.</param>
        /// <param name = "commonHostedToken">The common hosted application file module token.</param>
        /// <param name="commonHostedTokenType">Type of the common hosted token.</param>
        /// <param name = "libraryFileName">Name of the library file.</param>
        /// <param name = "libraryToken">The library token.</param>
        /// <param name="libraryTokenType">Type of the library token.</param>
        internal ModuleAccessRule(
            string commonHostedFileName,
            string commonHostedToken,
            TokenType commonHostedTokenType,
            string libraryFileName,
            string libraryToken,
            TokenType libraryTokenType)
        {
            this.CommonHostApplication = commonHostedFileName;
            if (string.IsNullOrWhiteSpace(commonHostedToken))
            {
                // A missing token is stored as "00" so the key always has a token field.
                this.CommonHostApplicationToken = "00";
            }
            else
            {
                this.CommonHostApplicationToken = commonHostedToken;
            }

            this.CommonHostApplicationTokenType = commonHostedTokenType;

            this.TargetModule = libraryFileName;
            if (string.IsNullOrWhiteSpace(libraryToken))
            {
                this.TargetModuleToken = "00";
            }
            else
            {
                this.TargetModuleToken = libraryToken;
            }

            this.TargetModuleTokenType = libraryTokenType;
            // The key is computed once here; the properties have private setters, so it stays in
            // step with them.
            this.CalculateKey();
        }

        /// <summary>
        ///   Gets or sets the common hosted application.
        /// </summary>
        /// <value>The common hosted application.</value>
        public string CommonHostApplication { get; private set; }

        /// <summary>
        ///   Gets or sets the target module.
        /// </summary>
        /// <value>The target module.</value>
        public string TargetModule { get; private set; }

        /// <summary>
        ///   Gets the common hosted application token.
        /// </summary>
        /// <value>The common hosted application token.</value>
        internal string CommonHostApplicationToken { get; private set; }

        /// <summary>
        ///   Gets the target module token.
        /// </summary>
        /// <value>The target module token.</value>
        internal string TargetModuleToken { get; private set; }

        /// <summary>
        /// Gets the common hosted application token type.
        /// </summary>
        /// <value>
        /// The type of the common hosted application token.
        /// </value>
        internal TokenType CommonHostApplicationTokenType { get; private set; }

        /// <summary>
        /// Gets the target module token type.
        /// </summary>
        /// <value>
        /// The target module token type.
        /// </value>
        internal TokenType TargetModuleTokenType { get; private set; }

        /// <summary>
        ///   Gets the key.
        /// </summary>
        /// <value>The key.</value>
        internal string Key { get; private set; }

        /// <summary>
        /// Builds a <see cref="ModuleAccessRule"/> from a <see cref="ModuleAccessRule.ToString"/> format string.
        /// </summary>
        /// <param name="moduleDesignation">The module designation.</param>
        /// <returns>The new ModuleAccessRule.</returns>
        /// <exception cref="System.ArgumentException">moduleDesignation is invalid</exception>
        /// <exception cref="System.ArgumentNullException">moduleDesignation is null or white space</exception>
        public static ModuleAccessRule BuildFromLegacyModuleDesignation(string moduleDesignation)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(moduleDesignation, "moduleDesignation");

            var tokenSeparator = new[] { "," };
            // The comma-separated part count chooses the format: 2 is file and token, 3 adds the
            // token type, 4 is host and plugin with tokens, 6 adds both token types.
            var parts = moduleDesignation.Split(tokenSeparator, StringSplitOptions.None);
            switch (parts.Length)
            {
                // No token type is given in this form, so the Specific type is assumed.
                case 2:
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[0]),
                        "moduleDesignation",
                        "Target module name is invalid");

                    // There isn't a common host application module information - this is a property based module access rule
                    return new ModuleAccessRule(
                        null, null, parts[0], parts[1]);
                case 3:
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[0]),
                        "moduleDesignation",
                        "Target module name is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[2]),
                        "moduleDesignation",
                        "Target module token type is invalid");
                    // Enum.Parse throws for an unknown name, so an invalid token type fails with
                    // that exception, not the argument message.
                    ThrowHelper.ThrowArgumentException(
                        (TokenType)Enum.Parse(typeof(TokenType), parts[2]) == TokenType.Intermediate
                        && string.IsNullOrWhiteSpace(parts[1]),
                        "moduleDesignation",
                        "Target module token is invalid");

                    // There isn't a common host application module information - this is a property based module access rule
                    return new ModuleAccessRule(
                        null, null, TokenType.Specific, parts[0], parts[1], (TokenType)Enum.Parse(typeof(TokenType), parts[2]));
                case 4:
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[0]),
                        "moduleDesignation",
                        "Common hosted application name is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[1]),
                        "moduleDesignation",
                        "Common hosted application module token is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[2]),
                        "moduleDesignation",
                        "Target module name is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[3]),
                        "moduleDesignation",
                        "Target module token is invalid");
                    return new ModuleAccessRule(
                        parts[0], parts[1], parts[2], parts[3]);
                case 6:
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[0]),
                        "moduleDesignation",
                        "Common hosted application name is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[2]),
                        "moduleDesignation",
                        "Common hosted application module token type is invalid");
                    ThrowHelper.ThrowArgumentException(
                        (TokenType)Enum.Parse(typeof(TokenType), parts[2]) == TokenType.Intermediate
                        && string.IsNullOrWhiteSpace(parts[1]),
                        "moduleDesignation",
                        "Common hosted application module token is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[3]),
                        "moduleDesignation",
                        "Target module name is invalid");
                    ThrowHelper.ThrowArgumentException(
                        string.IsNullOrWhiteSpace(parts[5]),
                        "moduleDesignation",
                        "Target module token type is invalid");
                    ThrowHelper.ThrowArgumentException(
                        (TokenType)Enum.Parse(typeof(TokenType), parts[5]) == TokenType.Intermediate
                        && string.IsNullOrWhiteSpace(parts[4]),
                        "moduleDesignation",
                        "Target module token is invalid");
                    return new ModuleAccessRule(
                        parts[0], parts[1], (TokenType)Enum.Parse(typeof(TokenType), parts[2]), parts[3], parts[4], (TokenType)Enum.Parse(typeof(TokenType), parts[5]));
                // Any other count, including 1 and 5, is refused; a file name containing a comma
                // also falls into the wrong case.
                default:
                    // Invalid.
                    throw new ArgumentException("The string does not match the expected format", "moduleDesignation");
            }
        }

        /// <summary>
        /// Builds an application access rule that includes a previously computed token.
        /// </summary>
        /// <param name="applicationFileName">The file path and name of the application.</param>
        /// <param name="token">The precomputed token.</param>
        /// <returns>A new <see cref="ModuleAccessRule"/> that includes a precomputed whitelist for an application.</returns>
        public static ModuleAccessRule BuildApplicationAccessRule(string applicationFileName, string token)
        {
            return BuildApplicationAccessRule(applicationFileName, token, TokenType.Specific);
        }

        /// <summary>
        /// Builds an application access rule that includes a previously computed token.
        /// </summary>
        /// <param name="applicationFileName">The file path and name of the application.</param>
        /// <param name="token">The token for the application file name.</param>
        /// <param name="tokenType">The type of the token given by <paramref name="token"/>.</param>
        /// <returns>A new <see cref="ModuleAccessRule"/> that includes a precomputed whitelist for an application.</returns>
        public static ModuleAccessRule BuildApplicationAccessRule(string applicationFileName, string token, TokenType tokenType)
        {
            ThrowHelper.ThrowArgumentException(
                string.IsNullOrWhiteSpace(applicationFileName),
                "applicationFileName",
                "Application file name is invalid");
            // A precomputed token may be blank only for the Specific type, where it is stored as
            // "00".
            ThrowHelper.ThrowArgumentException(
                tokenType == TokenType.Intermediate && string.IsNullOrWhiteSpace(token),
                "token",
                "Precomputed token for application file name '" + applicationFileName + "' is invalid");

            ServiceTrace.LogTrace(
                "A precomputed whitelist is being applied for application {0}", new object[] { applicationFileName });

            // The file is not checked on disk here, because the token is supplied rather than read
            // from the file.
            return new ModuleAccessRule(null, null, TokenType.Specific, applicationFileName, token, tokenType);
        }

        /// <summary>
        /// Builds an plugin access rule that includes previously computed tokens.
        /// </summary>
        /// <param name="commonApplicationFileName">Common name of the application file.</param>
        /// <param name="commonApplicationFileToken">The common application file token.</param>
        /// <param name="pluginFileName">Name of the plugin file.</param>
        /// <param name="pluginFileToken">The plugin file token.</param>
        /// <returns>A new <see cref="ModuleAccessRule"/> that includes a precomputed whitelist for an application and plugin.</returns>
        public static ModuleAccessRule BuildPluginAccessRule(
            string commonApplicationFileName, string commonApplicationFileToken, string pluginFileName, string pluginFileToken)
        {
            return BuildPluginAccessRule(commonApplicationFileName, commonApplicationFileToken, TokenType.Specific, pluginFileName, pluginFileToken, TokenType.Specific);
        }

        /// <summary>
        /// Builds an plugin access rule that includes previously computed tokens.
        /// </summary>
        /// <param name="commonApplicationFileName">Common name of the application file.</param>
        /// <param name="commonApplicationFileToken">The common application file token.</param>
        /// <param name="commonApplicationFileTokenType">The type of the common application file token.</param>
        /// <param name="pluginFileName">Name of the plugin file.</param>
        /// <param name="pluginFileToken">The plugin file token.</param>
        /// <param name="pluginFileTokenType">The type of the plugin file token.</param>
        /// <returns>A new <see cref="ModuleAccessRule"/> that includes a precomputed whitelist for an application and plugin.</returns>
        public static ModuleAccessRule BuildPluginAccessRule(
            string commonApplicationFileName, string commonApplicationFileToken, TokenType commonApplicationFileTokenType, string pluginFileName, string pluginFileToken, TokenType pluginFileTokenType)
        {
            ThrowHelper.ThrowArgumentException(
                string.IsNullOrWhiteSpace(commonApplicationFileName),
                "commonApplicationFileName",
                "Common application file name is invalid");
            ThrowHelper.ThrowArgumentException(
                commonApplicationFileTokenType == TokenType.Intermediate && string.IsNullOrWhiteSpace(commonApplicationFileToken),
                "commonApplicationFileToken",
                "Precomputed token for common application file name '" + commonApplicationFileName + "' is invalid");
            ThrowHelper.ThrowArgumentException(
                string.IsNullOrWhiteSpace(pluginFileName),
                "pluginFileName",
                "Plugin file name for common application '" + commonApplicationFileName + "' is invalid");
            ThrowHelper.ThrowArgumentException(
                pluginFileTokenType == TokenType.Intermediate && string.IsNullOrWhiteSpace(pluginFileToken),
                "pluginFileToken",
                "Precomputed token for application '" + commonApplicationFileName + "' plugin '" + pluginFileName
                + "' is invalid");

            ServiceTrace.LogTrace(
                "A precomputed whitelist is being applied for common application {0} with plugin {1}",
                new object[] { commonApplicationFileName, pluginFileName });

            // No file checks are made here either; both tokens are taken as supplied.
            return new ModuleAccessRule(commonApplicationFileName, commonApplicationFileToken, commonApplicationFileTokenType, pluginFileName, pluginFileToken, pluginFileTokenType);
        }

        /// <summary>
        ///   Gets the module token.
        /// </summary>
        /// <param name = "filePath">The file path.</param>
        /// <returns>The module token.</returns>
        public static string GetModuleToken(string filePath)
        {
            var authenticodeToken = GetModuleAuthenticodeToken(filePath);
            if (authenticodeToken == null)
            {
                // Empty token
                authenticodeToken = new byte[1];
            }

            return authenticodeToken.FromByteArrayToHex();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Without a key the object's default string is returned; otherwise the key, which is
            // the same comma format the legacy parser reads.
            if (string.IsNullOrWhiteSpace(this.Key))
            {
                return base.ToString();
            }

            return this.Key;
        }

        /// <summary>
        ///   Gets the module authenticode token.
        /// </summary>
        /// <param name = "filePath">The file path.</param>
        /// <returns>The module authenticode token.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Deliberate choice not to throw here.")]
        private static byte[] GetModuleAuthenticodeToken(string filePath)
        {
            byte[] authenticodeToken = null;

            try
            {
                var currentFile = new FileInfo(filePath);
                // A missing file gives no token rather than an exception.
                if (currentFile.Exists)
                {
                    // Unsigned files make this throw; the catch below turns that into the empty
                    // token.
                    X509Certificate cert = X509Certificate.CreateFromSignedFile(currentFile.FullName);
                    // The certificate only names the signer: its hash is the token only while the
                    // signature holds for the file as it is now.
                    if (IsAuthenticodeSignatureValid(currentFile.FullName, cert))
                    {
                        authenticodeToken = cert.GetCertHash();
                    }
                }
            }
            catch
            {
            }

            return authenticodeToken;
        }

        /// <summary>
        ///   Checks that the file's Authenticode signature was made by the given certificate over
        ///   the file's present contents.
        /// </summary>
        /// <param name = "filePath">The file path.</param>
        /// <param name = "signer">The certificate that the signature names.</param>
        /// <returns><c>true</c> when the signature and the file's digest hold.</returns>
        private static bool IsAuthenticodeSignatureValid(string filePath, X509Certificate signer)
        {
            var image = File.ReadAllBytes(filePath);
            // PE header: the optional header follows the 4 byte signature and the 20 byte file
            // header; its data directories start at 96 (PE32) or 112 (PE32+), the fifth being
            // the certificate table, given as a file offset and a size.
            int optionalHeader = BitConverter.ToInt32(image, 0x3C) + 24;
            int checkSum = optionalHeader + 64;
            int certificateEntry = optionalHeader + (BitConverter.ToUInt16(image, optionalHeader) == 0x20B ? 112 : 96) + 32;
            int tableOffset = BitConverter.ToInt32(image, certificateEntry);
            int tableSize = BitConverter.ToInt32(image, certificateEntry + 4);

            // The first WIN_CERTIFICATE: its length, then revision and type, then the PKCS #7 data.
            var signature = new byte[BitConverter.ToInt32(image, tableOffset) - 8];
            Array.Copy(image, tableOffset + 8, signature, 0, signature.Length);
            var signedData = new SignedCms();
            signedData.Decode(signature);
            signedData.CheckSignature(true);
            var signerInfo = signedData.SignerInfos[0];
            if (signerInfo.Certificate == null || signerInfo.Certificate.GetCertHashString() != signer.GetCertHashString())
            {
                return false;
            }

            // The signed content ends with the digest of the image without its checksum, its
            // certificate table entry and the table itself.
            using (var hash = HashAlgorithm.Create(signerInfo.DigestAlgorithm.FriendlyName))
            {
                hash.TransformBlock(image, 0, checkSum, null, 0);
                hash.TransformBlock(image, checkSum + 4, certificateEntry - checkSum - 4, null, 0);
                hash.TransformBlock(image, certificateEntry + 8, tableOffset - certificateEntry - 8, null, 0);
                hash.TransformFinalBlock(image, tableOffset + tableSize, image.Length - tableOffset - tableSize);
                var content = signedData.ContentInfo.Content;
                var digest = hash.Hash;
                return content.Length >= digest.Length && content.Skip(content.Length - digest.Length).SequenceEqual(digest);
            }
        }

        /// <summary>
        ///   Calculates the key.
        /// </summary>
        private void CalculateKey()
        {
            var moduleKey = new StringBuilder();
            // The host part appears only for plugin rules, giving keys with six parts for plugin
            // rules and three for application rules.
            if (this.CommonHostApplication != null)
            {
                moduleKey.Append(this.CommonHostApplication);
                moduleKey.Append(",");
                if (this.CommonHostApplicationToken != null)
                {
                    moduleKey.Append(this.CommonHostApplicationToken);
                }
                else
                {
                    moduleKey.Append("00");
                }

                moduleKey.Append(",");
                // The token type is written by enum name, so the legacy parser can read it back
                // with Enum.Parse.
                moduleKey.Append(this.CommonHostApplicationTokenType);
                moduleKey.Append(",");
            }

            moduleKey.Append(this.TargetModule);
            moduleKey.Append(",");
            if (this.TargetModuleToken != null)
            {
                moduleKey.Append(this.TargetModuleToken);
            }
            else
            {
                moduleKey.Append("00");
            }

            moduleKey.Append(",");
            moduleKey.Append(this.TargetModuleTokenType);
            // Example: a rule for app.exe with token "00" and type Specific has the key
            // "app.exe,00,Specific".
            this.Key = moduleKey.ToString();
        }
    }
}
