/*
 * xUnit tests for the data store client library's building blocks. They check that the transport
 * header round-trips through its fixed byte size, that module access rule keys are built from
 * legacy designation strings, and that a module token reflects the Authenticode signature. They
 * also check that SecretSecurity ignores a rule whose key is already present, and that the
 * converters map rules between the wire JSON types and the API types. Each test stands alone; only
 * the signature test touches files, and it deletes its temporary copy.
 */
using System;
using System.IO;
using System.Linq;
using ElleLix.DataStore.Consumer.V3;
using ElleLix.DataStore.Consumer.V3.Messages;
using ElleLix.DataStore.Consumer.V3.Transport;
using Xunit;

namespace Tests
{
    public class DataStoreRulesTests
    {
        [Fact]
        public void TransportHeaderRoundTripsThroughItsSixtyBytes()
        {
            var bytes = new TransportHeader(1234, TransportHeader.VersionTwo, true, 5).ToBytes();

            Assert.Equal(TransportHeader.SizeInBytes, bytes.Length);
            var header = TransportHeader.FromBytes(bytes);
            Assert.Equal(1234, header.Length);
            Assert.Equal(TransportHeader.VersionTwo, header.Version);
            Assert.True(header.IsRequest);
            Assert.Equal(5, header.MessageType);
            // A buffer shorter than SizeInBytes is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => TransportHeader.FromBytes(new byte[10]));
        }

        [Fact]
        public void TransportHeaderLargerThanSixtyBytesIsRefused()
        {
            // LongHeader's extra Padding property is expected to make the serialized header longer
            // than SizeInBytes, which ToBytes refuses.
            Assert.Throws<InvalidOperationException>(() => new LongHeader().ToBytes());
        }

        [Theory]
        [InlineData("app.exe,AB", "app.exe,AB,Specific")]
        [InlineData("app.exe,,Intermediate", null)]
        [InlineData("app.exe,,Specific", "app.exe,00,Specific")]
        [InlineData("host.exe,11,plugin.dll,22", "host.exe,11,Specific,plugin.dll,22,Specific")]
        [InlineData("host.exe,11,Intermediate,plugin.dll,22,Specific", "host.exe,11,Intermediate,plugin.dll,22,Specific")]
        [InlineData("host.exe,11,plugin.dll,22,Specific", null)]
        public void LegacyModuleDesignationBuildsTheRuleKey(string designation, string expectedKey)
        {
            if (expectedKey == null)
            {
                Assert.Throws<ArgumentException>(() => ModuleAccessRule.BuildFromLegacyModuleDesignation(designation));
                return;
            }

            var rule = ModuleAccessRule.BuildFromLegacyModuleDesignation(designation);

            Assert.Equal(expectedKey, rule.Key);
            // ToString must give a designation that parses back to the same key.
            Assert.Equal(expectedKey, ModuleAccessRule.BuildFromLegacyModuleDesignation(rule.ToString()).Key);
        }

        [Fact]
        public void ModuleTokenIsTheSignersHashOnlyWhileTheSignatureHolds()
        {
            // Data/SignedModule.dll carries an Authenticode signature by a test certificate.
            var signed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SignedModule.dll");
            var altered = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dll");
            var image = File.ReadAllBytes(signed);
            // Flipping one bit in the byte at offset 0x200 makes the image differ from what its
            // signature covers.
            image[0x200] ^= 1;
            File.WriteAllBytes(altered, image);
            try
            {
                Assert.Equal("676D57A08158B1912C7840EEC94E7BD74DC66BC8", new ModuleAccessRule(signed).TargetModuleToken);
                // With the signature broken, the token falls back to "00".
                Assert.Equal("00", new ModuleAccessRule(altered).TargetModuleToken);
            }
            finally
            {
                File.Delete(altered);
            }
        }

        [Fact]
        public void SecretSecurityIgnoresARuleWithTheSameKey()
        {
            var security = new SecretSecurity();
            security.AddAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("app.exe,AB"));
            // "app.exe,AB" and "app.exe,AB,Specific" have the same key, so this add is ignored and
            // two rules remain.
            security.AddAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("app.exe,AB,Specific"));
            security.AddAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("other.exe,AB"));

            Assert.Equal(new[] { "app.exe,AB,Specific", "other.exe,AB,Specific" }, security.AccessRules.Select(r => r.Key));

            // Removal matches by key, so the untyped designation removes the rule added earlier.
            security.RemoveAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("app.exe,AB"));
            Assert.Equal(new[] { "other.exe,AB,Specific" }, security.AccessRules.Select(r => r.Key));
        }

        [Fact]
        public void MessageConvertersMapModuleRulesBetweenWireAndApi()
        {
            var security = new SecretSecurity();
            security.AddAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("host.exe,11,plugin.dll,22"));
            security.AddAccessRule(ModuleAccessRule.BuildFromLegacyModuleDesignation("app.exe,AB,Intermediate"));

            var wire = security.ToProtocol();
            var rules = wire.AccessRules.ToList();
            // A two-file designation fills CommonHostApplication with the host file and
            // TargetModule with the second token, 22, while a one-file rule has no host
            // application.
            Assert.Equal("host.exe", rules[0].CommonHostApplication.FileName);
            Assert.Equal("22", rules[0].TargetModule.Token);
            Assert.Null(rules[1].CommonHostApplication);
            Assert.Equal(TokenType.Intermediate, rules[1].TargetModule.TokenType);

            var api = wire.ToApi();
            Assert.Equal(security.AccessRules.Select(r => r.Key), api.AccessRules.Select(r => r.Key));
            // A wire rule with no module data cannot convert and throws.
            Assert.Throws<InvalidOperationException>(() => new JsonModuleAccessRule().ToApi());
        }

        [Fact]
        public void MessageConvertersMapUserGroupRulesBetweenWireAndApi()
        {
            var entry = new AccessControlEntry(WellKnownGroup.Everyone, AccessMask.Read);

            var wire = entry.ToProtocol();
            Assert.Equal(AccessContextType.Group, wire.ContextType);
            // Everyone is expected to go on the wire as a group with this SID string.
            Assert.Equal("S-1-1-0", wire.Identity);
            Assert.Equal(AccessMask.Read, wire.Access);

            // Null entries in the wire array are skipped, and a null array converts to an empty
            // sequence.
            var api = new[] { wire, null }.ToApi().Single();
            Assert.Equal("S-1-1-0", api.Name);
            Assert.Equal(AccessContextType.Group, api.ContextType);
            Assert.Empty(((JsonUserGroupAccessRule[])null).ToApi());
            Assert.Throws<InvalidOperationException>(
                () => new AccessControlEntry(AccessContextType.User, string.Empty, AccessMask.Read).ToProtocol());
        }

        private class LongHeader : TransportHeader
        {
            public LongHeader()
                : base(1, VersionTwo, true, 1)
            {
            }

            public string Padding
            {
                // Forty characters, included so that the serialized header outgrows its fixed
                // size.
                get { return new string('x', 40); }
            }
        }
    }
}
