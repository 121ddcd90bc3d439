/*
 * Checks that the adapter's Configuration survives a save and load, keeps its password out of the
 * XML as plain text, refuses invalid settings without writing a file, and falls back to defaults
 * for an unknown name. Each test takes a fresh name from DataFolder.NewName, so its XML file is
 * its own and never collides with another test's. The password checks read the raw Password
 * element and the private key fields of SimplerAES to compare how the text is stored with the key
 * built into the binary.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TALLADEX.Adapter;
using TALLADEX.Base;
using Xunit;

namespace TALLADEX.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SaveThenLoadKeepsSettingsAndHidesPassword()
        {
            string name = DataFolder.NewName();
            var saved = new Configuration(name)
            {
                ServerName = "http://127.0.0.1:5000", UserName = "baker", Password = "s3cret-dough",
                ServerTimeZone = -5, Maximum = "60", Minimum = "600", LogLevel = LogLevel.Warning,
                RootViewModelItemUid = Guid.NewGuid(),
            };
            saved.Save();

            // The password must not appear verbatim anywhere in the saved file.
            Assert.DoesNotContain("s3cret-dough", File.ReadAllText(DataFolder.File(name, ".xml")));
            Configuration loaded = Configuration.Load(name);
            Assert.Equal(name, loaded.Name);
            // ToString gives a comparable summary of both objects, so one assertion covers every
            // setting it includes.
            Assert.Equal(saved.ToString(), loaded.ToString());
            Assert.Equal("s3cret-dough", loaded.Password);

            // Stored under this install's key with a new vector each time, not under the key the binary holds.
            string stored = StoredPassword(name);
            saved.Save();
            // Saving the same password again must give different stored text, which shows a fresh
            // vector is used on each save.
            Assert.NotEqual(stored, StoredPassword(name));
            byte[] bytes = Convert.FromBase64String(stored);
            string withBinaryKey;
            // Decrypting with the binary's key either fails on padding, caught below as null, or
            // yields other text; both count as not recovering the password.
            try { withBinaryKey = Encoding.UTF8.GetString(BinaryKey(false).TransformFinalBlock(bytes, 0, bytes.Length)); }
            catch (CryptographicException) { withBinaryKey = null; }
            Assert.NotEqual("s3cret-dough", withBinaryKey);

            // A password stored under the binary's key before still loads.
            byte[] plain = Encoding.UTF8.GetBytes("s3cret-dough");
            string file = DataFolder.File(name, ".xml");
            // Swaps the stored ciphertext for one made under the binary's key and vector, as an
            // older file would hold, before loading again.
            File.WriteAllText(file, File.ReadAllText(file).Replace(StoredPassword(name),
                Convert.ToBase64String(BinaryKey(true).TransformFinalBlock(plain, 0, plain.Length))));
            Assert.Equal("s3cret-dough", Configuration.Load(name).Password);
        }

        private static string StoredPassword(string name)
        {
            // Returns the Base64 text between the Password tags of the saved XML, or an empty
            // string when the match fails.
            return Regex.Match(File.ReadAllText(DataFolder.File(name, ".xml")), "<Password>(.*)</Password>").Groups[1].Value;
        }

        private static ICryptoTransform BinaryKey(bool encrypt)
        {
            // Reads the private static byte arrays named key and vector from SimplerAES by
            // reflection.
            byte[] Field(string field) => (byte[])typeof(SimplerAES).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return encrypt ? Aes.Create().CreateEncryptor(Field("key"), Field("vector")) : Aes.Create().CreateDecryptor(Field("key"), Field("vector"));
        }

        [Theory]
        [InlineData(13, "root", "Provide a value between -12 and 12.")]
        [InlineData(0, "", "The root node name cannot be empty.")]
        public void SaveRefusesInvalidSettings(int timeZone, string rootNodeName, string error)
        {
            string name = DataFolder.NewName();
            var configuration = new Configuration(name) { ServerTimeZone = timeZone, RootNodeName = rootNodeName };

            // Save throws a plain Exception whose message starts with a fixed heading and then
            // lists the errors found.
            Exception err = Assert.Throws<Exception>(() => configuration.Save());
            Assert.StartsWith("Errors were found in the configuration", err.Message);
            Assert.Contains(error, err.Message);
            // A refused save must leave no XML file behind.
            Assert.False(File.Exists(DataFolder.File(name, ".xml")));
        }

        [Fact]
        public void LoadOfUnknownNameIsNullAndLoadOrCreateGivesDefaults()
        {
            string name = DataFolder.NewName();

            // Load gives null when no file exists for the name; LoadOrCreate instead returns an
            // object equal to a new Configuration.
            Assert.Null(Configuration.Load(name));
            Configuration created = Configuration.LoadOrCreate(name);
            Assert.Equal(new Configuration(name).ToString(), created.ToString());
            Assert.Equal(360, created.StartTimeQueryPadding);
            Assert.Equal("root", created.RootNodeName);
        }
    }
}
