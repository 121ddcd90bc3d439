using System;
using System.IO;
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

            Assert.DoesNotContain("s3cret-dough", File.ReadAllText(DataFolder.File(name, ".xml")));
            Configuration loaded = Configuration.Load(name);
            Assert.Equal(name, loaded.Name);
            Assert.Equal(saved.ToString(), loaded.ToString());
            Assert.Equal("s3cret-dough", loaded.Password);
        }

        [Theory]
        [InlineData(13, "root", "Provide a value between -12 and 12.")]
        [InlineData(0, "", "The root node name cannot be empty.")]
        public void SaveRefusesInvalidSettings(int timeZone, string rootNodeName, string error)
        {
            string name = DataFolder.NewName();
            var configuration = new Configuration(name) { ServerTimeZone = timeZone, RootNodeName = rootNodeName };

            Exception err = Assert.Throws<Exception>(() => configuration.Save());
            Assert.StartsWith("Errors were found in the configuration", err.Message);
            Assert.Contains(error, err.Message);
            Assert.False(File.Exists(DataFolder.File(name, ".xml")));
        }

        [Fact]
        public void LoadOfUnknownNameIsNullAndLoadOrCreateGivesDefaults()
        {
            string name = DataFolder.NewName();

            Assert.Null(Configuration.Load(name));
            Configuration created = Configuration.LoadOrCreate(name);
            Assert.Equal(new Configuration(name).ToString(), created.ToString());
            Assert.Equal(360, created.StartTimeQueryPadding);
            Assert.Equal("root", created.RootNodeName);
        }
    }
}
