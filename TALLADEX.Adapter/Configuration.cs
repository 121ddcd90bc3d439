/*
 * Holds the settings of one named instance and saves them to, or loads them from, an XML file
 * whose path is derived from the instance name. Load returns null on any failure, and LoadOrCreate
 * then falls back to a new instance with the default values; that new instance is not written to
 * disk. Save validates first and throws before the file is touched. The plain password and the
 * name are never serialized: the password travels through the EncryptedPassword property, and Load
 * reassigns the name after deserializing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    /// <summary>
    /// XmlSerializer needs the public parameterless constructor below. Property initializers run
    /// before deserialization, so any element missing from an older file keeps its default value.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The name is excluded from the XML and is known only from the key passed to Load or the
        /// constructor; the setter sends every value through FixName, so null or "" becomes
        /// "Default".
        /// </summary>
        [XmlIgnore()]
        [Category("Instance")]
        [Description("The name of the SimApi instance.")]
        [ReadOnly(true)]
        [Browsable(false)]
        public string Name
        {
            get { return _name; }
            set { _name = FixName(value); }
        }
        private string _name;

        [Category("	TALLADEX server")]
        [Description("The URL to the TALLADEX server to connect to. For example, the demo server of NORROZO: https://portal.example")]
        [DisplayName("Server URL")]
        public string ServerName { get; set; }

        [Category("	TALLADEX server")]
        [Description("The user name for connecting to the TALLADEX server.")]
        [DisplayName("User name")]
        public string UserName { get; set; }

        /// <summary>
        /// This property is excluded from the XML so the plain text is never written;
        /// EncryptedPassword carries it instead.
        /// </summary>
        [XmlIgnore()]
        [Category("	TALLADEX server")]
        [Description("The password for connecting to the TALLADEX server.")]
        [DisplayName("Password")]
        [PasswordPropertyText(true)]
        public string Password { get; set; }

        /// <summary>
        /// The getter encrypts the current Password on every serialization, and the setter decrypts
        /// while deserializing; the XML element keeps the name "Password".
        /// </summary>
        [XmlElement("Password")]
        [Browsable(false)]
        public string EncryptedPassword
        {
            get { return EncryptPassword(Password); }
            set { Password = DecryptPassword(value); }
        }

        /// <summary>
        /// Null or empty input gives "" without calling the SimplerAES helper, and any exception
        /// also gives "", so a failed encryption saves an empty password element.
        /// </summary>
        private static string EncryptPassword(string value)
        {
            try
            {
                return String.IsNullOrEmpty(value) ? "" : new SimplerAES().Encrypt(value);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// A value that fails to decrypt becomes an empty password rather than making Load fail.
        /// </summary>
        private static string DecryptPassword(string value)
        {
            try
            {
                return String.IsNullOrEmpty(value) ? "" : new SimplerAES().Decrypt(value);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Only whole hours are stored. The range -12 to 12 is checked only by ValidateSettings
        /// during Save, so a hand-edited file can still load an out-of-range value.
        /// </summary>
        [Category("	TALLADEX server")]
        [Description("The TALLADEX server computer time zone is required to be able to interpret the timestamps (in local time) returned by the TALLADEX server. " +
            "Valid numbers are -12 to 12 corresponding to UTC-12 to UTC+12. " +
            "For example, for a German server the setting should be 1 because the Central European time zone is UTC +1")]
        [DisplayName("Server time zone (UTC)")]
        public int ServerTimeZone { get; set; }


        /// <summary>
        /// The empty name is turned into "Default" by the Name setter.
        /// </summary>
        public Configuration() : this("")
        {
        }

        /// <summary>
        /// The value is in seconds; the default of 360 looks back 6 minutes.
        /// </summary>
        [Category("	TALLADEX server")]
        [Description("For historical data requests, the SimApi must look for values before the start time of the request " +
            "in order to find initial values for the tags. This setting defines how far back to look for a previous value. If no value is found, missing value is returned.")]
        [DisplayName("Start time query padding (seconds)")]
        public int StartTimeQueryPadding { get; set; } = 360;
                
        [Category("	TALLADEX server")]
        [Description("The API version of the server. Must match the version of the TALLADEX web API of the server.")]
        [DisplayName("API version")]
        public string ApiVersion { get; set; } = "v3.1";

        [Category("	TALLADEX server")]
        [Description("An arbitrary name of the root node to display in the SimApi.")]
        [DisplayName("Root node name")]
        public string RootNodeName { get; set; } = "root";

        [Category("	TALLADEX server")]
        [Description("The GUID of the node to make available through the SimApi (including sub-nodes and tags). " +
            "The default empty GUID (all zeros) corresponds to the root view with all sub-nodes and tags ('SV' - the standard view).")]
        [DisplayName("Root view model uid")]
        public Guid RootViewModelItemUid { get; set; }

        /// <summary>
        /// Connection splits this on ';' and parses each part with int.Parse, so "60;300" yields
        /// MAX60 and MAX300 nodes. The default "" splits into a single empty part that fails to
        /// parse, which makes Connection log a warning and create no MAX nodes.
        /// </summary>
        [Category("	Synthetic data aggregation nodes")]
        [Description("A semicolon-separated list of natural numbers representing seconds. For each number, a MAX[s] node will be created. Tags in that node returns the maximum value over the supplied time s.")]
        [DisplayName("MAX nodes")]
        public string Maximum { get; set; } = "";

        [Category("	Synthetic data aggregation nodes")]
        [Description("A semicolon-separated list of natural numbers representing seconds. Or leave empty to not use min/max nodes. For each number, a MIN[s] node will be created. Tags in that node returns the minimum value over the supplied time s.")]
        [DisplayName("MIN nodes")]
        public string Minimum { get; set; } = "";

        /// <summary>
        /// The loggers write a message when its level is at or below this setting, unless the
        /// message is forced.
        /// </summary>
        [Category("SimApi log settings")]
        [Description("Controls how much information is written to the log file (Debug, Information, Warning, Error, Critical). " +
            "Debug is helpful for troubleshooting issues with the SimApi, but increases disk usage and can affect performance negatively. " +
            "Information is recommended for production use.")]
        [DisplayName("Log Level")]
        public LogLevel LogLevel { get; set; } = LogLevel.Debug;

        /// <summary>
        /// The file logger multiplies this by 1024 * 1024, so 10 gives a limit of 10485760 bytes;
        /// with 0 the size check is skipped.
        /// </summary>
        [Category("SimApi log settings")]
        [Description("Controls the max size of the log file before creating a new file. Setting this to 0 means infinite size.")]
        [DisplayName("Log Max Size (MB)")]
        public ulong LogMaxSize { get; set; } = 10;

        /// <summary>
        /// Assigning through the Name setter applies the FixName normalisation.
        /// </summary>
        public Configuration(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Any validation or I/O exception propagates to the caller. FileMode.Create overwrites an
        /// existing file, and the parameterless UTF8Encoding writes no byte-order mark.
        /// </summary>
        public void Save()
        {
            // Validate settings.
            ValidateSettings();

            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));

            using (FileStream fs = new FileStream(GetConfigurationFilePath(Name), FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs, new UTF8Encoding()))
            {
                serializer.Serialize(sw, this);
            }
        }

        /// <summary>
        /// The path uses the fixed-up name, so a null or empty name reads the "Default" file. Any
        /// failure, such as a missing file or malformed XML, returns null instead of throwing.
        /// </summary>
        public static Configuration Load(string name)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
                using (FileStream fs = new FileStream(GetConfigurationFilePath(FixName(name)), FileMode.Open))
                using (StreamReader sr = new StreamReader(fs))
                {
                    Configuration configuration = (Configuration)serializer.Deserialize(sr);
                    configuration.Name = name; // Name is not serialized, so assign it here.
                    return configuration;
                }
            }
            catch (Exception)
            {
                // Do not log since no logger exists here.
                return null;
            }
        }

        /// <summary>
        /// This never returns null.
        /// </summary>
        public static Configuration LoadOrCreate(string name)
        {
            return Load(name) ?? new Configuration(name);
        }

        private static string FixName(string name)
        {
            // Technically, Name cannot be null because that's the key of the configurations dictionary
            // and Dictionary<>s don't allow null keys. However, since Name is a writable property,
            // let's clean up any nulls that we can, in case something internal does a configuration.Name = null.
            return !String.IsNullOrEmpty(name) ? name : "Default";
        }

        /// <summary>
        /// Misc.GetFilePath resolves the file name formed from the fixed prefix plus the name, so
        /// instance "Plant1" maps to a name ending in "Plant1.xml".
        /// </summary>
        private static string GetConfigurationFilePath(string name)
        {
            return Misc.GetFilePath(String.Format("TALLADEX{0}.xml", name));
        }

        public static string GetLogFilePath(string name)
        {
            return Misc.GetLogFilePath(name);
        }

        /// <summary>
        /// Connection logs this text at start-up. The password is left out, and an empty user name
        /// is shown as the placeholder text. The "Maximum_Historic_Data_Delay" line reports
        /// StartTimeQueryPadding.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Instance name: {0}\n", Name);
            sb.AppendFormat("Server URL: {0}\n", ServerName);
            sb.AppendFormat("User name: {0}\n", String.IsNullOrEmpty(UserName) ? "<current process user account>" : UserName);
            sb.AppendFormat("Server time zone: {0}\n", ServerTimeZone);
            sb.AppendFormat("Maximum_Historic_Data_Delay: {0}\n", StartTimeQueryPadding);
            sb.AppendFormat("API version: {0}\n", ApiVersion);
            sb.AppendFormat("Root node name: {0}\n", RootNodeName);
            sb.AppendFormat("Root viewModelItemUid: {0}\n", RootViewModelItemUid);
            sb.AppendFormat("Min node configuration: {0}\n", Minimum);
            sb.AppendFormat("Max node configuration: {0}\n", Maximum);
            sb.AppendFormat("Log level: {0}\n", LogLevel);
            sb.AppendFormat("Log file max size: {0}", LogMaxSize);
            return sb.ToString();
        }

        /// <summary>
        /// All problems are collected first and reported together in one exception. Minimum and
        /// Maximum are only checked for null here, and their number lists are parsed later by
        /// Connection.
        /// </summary>
        private void ValidateSettings()
        {
            List<string> errors = new List<string>();
           
            if (ServerTimeZone > 12 || ServerTimeZone < -12)
            {
                errors.Add("Provide a value between -12 and 12.");
            }
            if (Minimum == null || Maximum == null)
            {
                errors.Add("Minimum or Maximum has invalid settings.");
            }
            if (RootNodeName.Length < 1)
            {
                errors.Add("The root node name cannot be empty.");
            }
            if (errors.Count > 0)
            {
                throw new Exception("Errors were found in the configuration:\n\n" + String.Join("\n", errors));
            }
        }
    }
}
