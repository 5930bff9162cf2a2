/*
 * Exercises the licence-file parser and editor against one multi-line licence text whose expiry
 * dates are built relative to today, so the expiry-based checks give the same outcome on any day
 * the tests run. Each test loads that text in one of three ways: from a temporary file through
 * LicenseServerUtil.GetLicenseFile, through the LicenseFile path constructor, or straight from a
 * string with LicenseFile.FromString. It then asserts on the parsed server line, vendor line and
 * features. The edit test also saves and reloads the file, and the last test checks how
 * LicenseClient.GetData splits extension option strings.
 */
using System;
using System.IO;
using System.Linq;
using VelbeDor.Licensing;
using VelbeDor.LicensingRLM.Service;
using Xunit;

namespace Tests.VelbeDor
{
    public class LicenseFileTests
    {
        /// <summary>
        /// Formats with the invariant culture so the month abbreviation in dd-MMM-yyyy is the same
        /// on every machine, matching the form the licence lines use.
        /// </summary>
        static string date(int daysFromToday)
        {
            return DateTime.Today.AddDays(daysFromToday).ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Six features: floating is counted (10) and continues onto a second line after a trailing
        /// backslash; nodelocked is permanent and host-based, with its options on a continuation
        /// line; expired, soon and later end 30 days ago, in 5 days and in 60 days; ancient has a
        /// lower-case month and an expiry long past.
        /// </summary>
        static readonly string Text = string.Join(Environment.NewLine, new[] {
            "# licence",
            "SERVER lichost 0011223344 5053",
            "VENDOR velbedor options=/opt/velbedor.opt",
            "LICENSE velbedor floating 2.0 " + date(400) + " 10 \\",
            "    customer=Acme sig=\"AB\"",
            "LICENSE velbedor nodelocked 2.0 permanent uncounted hostid=0011223344 HOST_BASED",
            "    options=extension_a,b",
            "LICENSE velbedor expired 2.0 " + date(-30) + " uncounted options=extension_a,b",
            "LICENSE velbedor soon 2.0 " + date(5) + " uncounted options=extension_soon",
            "LICENSE velbedor later 2.0 " + date(60) + " uncounted options=extension_later",
            "LICENSE velbedor ancient 2.0 01-jan-2010 uncounted options=extension_x" });

        [Fact]
        public void Parse_ReadsServerVendorAndFeatures()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Text);
            // The port is read from the fourth token of the SERVER line, 5053 here.
            var lic = LicenseServerUtil.GetLicenseFile(path);
            Assert.Equal(5053, lic.Port);
            Assert.StartsWith("VENDOR velbedor", lic.VendorLine);
            // Features keep file order; the comment, SERVER and VENDOR lines yield none.
            Assert.Equal(new[] { "floating", "nodelocked", "expired", "soon", "later", "ancient" }, lic.Features.Select(f => f.Feature));
            Assert.Equal("velbedor", lic.Features[0].Vendor);
            // FEATURE and INCREMENT lines name the feature before the vendor.
            var increment = LicenseFile.FromString("INCREMENT f1 abc 2.0 permanent uncounted").Features.Single();
            Assert.Equal(new[] { "f1", "abc" }, new[] { increment.Feature, increment.Vendor });
            // The floating feature is expected to make the file floating, and HOST_BASED on the
            // nodelocked line to make it host-based; nothing in the text marks it user-based.
            Assert.True(lic.HasFloatingLicenses);
            Assert.True(lic.HasHostBasedFeatures());
            Assert.False(lic.HasUserBasedFeatures());
        }

        [Fact]
        public void ContinuationLines_AreJoinedIntoOneFeature_WithTheirValues()
        {
            var lic = LicenseFile.FromString(Text);
            var floating = lic.Features[0];
            // The backslash join keeps the continuation line's key=value pairs in the floating
            // feature's Contents.
            Assert.Contains("customer=Acme", floating.Contents);
            Assert.Equal(LicenseFeature.LicenseTypeEnum.Floating, floating.LicenseType);
            // A counted feature shows its count as Qty in ToString; the uncounted nodelocked one
            // has none.
            Assert.Contains("Qty: 10", floating.ToString());
            var node = lic.Features[1];
            Assert.Equal(LicenseFeature.LicenseTypeEnum.NodeLocked, node.LicenseType);
            // The options= value on the continuation line is taken whole, comma included.
            Assert.Equal("extension_a,b", node.Options);
            Assert.True(node.IsHostBased && node.RequiresOptionFile);
            Assert.DoesNotContain("Qty", node.ToString());
        }

        [Fact]
        public void EditAndSave_WritesPortAndLine_AndLeavesABackup()
        {
            // A fresh folder, so the backup glob at the end can only find this test's backup.
            string dir = Path.Combine(Path.GetTempPath(), "LicTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "VelbeDor.lic");
            File.WriteAllText(path, Text);
            var lic = new LicenseFile(path);
            lic.UpdatePortNumber(6000);
            lic.AppendContents("# edited");
            string cwd = Environment.CurrentDirectory;
            // Save runs with the licence folder as the current directory, and the finally puts the
            // old one back even if Save throws.
            Environment.CurrentDirectory = dir;
            try { lic.Save(); }
            finally { Environment.CurrentDirectory = cwd; }
            var saved = new LicenseFile(path);
            Assert.Equal(6000, saved.Port);
            Assert.EndsWith("# edited", saved.Contents);
            // The single .licbak written beside the licence holds the text as it was before the
            // edits.
            Assert.Equal(Text, File.ReadAllText(Directory.GetFiles(dir, "VelbeDor*.licbak").Single()));
        }

        [Theory]
        [InlineData("SERVER host id", "SERVER host id 6000", 6000)]
        [InlineData("SERVER host id 5053", "SERVER host id 6000", 6000)]
        [InlineData("SERVER host", "SERVER host", -1)]
        public void UpdatePort_AppendsToThreeTokens_ReplacesTheFourth_AgainOnASecondUpdate(string server, string expected, int port)
        {
            // Lines end in a bare \n, and the Contents checks show the edit keeps that ending.
            var lic = LicenseFile.FromString(server + "\nVENDOR v\n");
            lic.UpdatePortNumber(6000);
            Assert.StartsWith(expected + "\n", lic.Contents);
            Assert.Equal(port, lic.Port);
            lic.UpdatePortNumber(7000);
            Assert.Equal(expected.Replace("6000", "7000"), lic.ServerLine);
            Assert.StartsWith(lic.ServerLine + "\n", lic.Contents);
        }

        [Fact]
        public void OptionsFile_FromVendorLine_ElseBesideTheLicence()
        {
            // The VENDOR line's options= path wins, and other keys on that line, such as port=,
            // are ignored.
            Assert.Equal("/opt/velbedor.opt", LicenseFile.FromString(Text).GetOptionsFile());
            Assert.Equal("/opt/abc.opt", LicenseFile.FromString("VENDOR abc options=/opt/abc.opt port=27001\n").GetOptionsFile());
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "VENDOR abc\n");
            // Without options=, the file is expected beside the licence, named after the vendor in
            // upper case plus .opt; a licence read from a string has no folder, so it gets null.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "ABC.opt"), new LicenseFile(path).GetOptionsFile());
            Assert.Null(LicenseFile.FromString("VENDOR abc\n").GetOptionsFile());
        }

        [Fact]
        public void ExtensionList_HoldsExpiredAndSoonExpiring_WithOptions()
        {
            var lic = LicenseFile.FromString(Text);
            // Only the expired feature and the one ending in 5 days are listed; the one ending in
            // 60 days and the long-expired one are not.
            Assert.Equal(new[] { "expired", "soon" }, lic.GetFeaturesToCheckExtension().Select(f => f.Feature));
            Assert.True(lic.ShouldCheckExtensions());
        }

        [Fact]
        public void LicenseClient_ParsesExtensionProducts_AndRefusesMalformed()
        {
            // Text after extension_ is split on commas with the spaces trimmed; a value without
            // the prefix is not extendable, and the prefix with nothing after it throws
            // FormatException.
            var data = LicenseClient.GetData("extension_electrical, mechanical");
            Assert.True(data.IsExtendable);
            Assert.Equal(new[] { "electrical", "mechanical" }, data.Products);
            Assert.False(LicenseClient.GetData("SUPERSEDE").IsExtendable);
            Assert.Throws<FormatException>(() => LicenseClient.GetData("extension_"));
        }
    }
}
