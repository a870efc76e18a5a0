/*
 * Holds the application's shared static settings: the per-user local application data folder, the
 * preferences file path, version and build-date helpers, licensing state, and the default assembly
 * and namespace lists. Preferences load lazily from an XML file on first access to AppPreferences
 * and are cached; SaveAppPreferences writes that same cached object back. The console writer is
 * also created on first use and then shared. The licensing fields are plain public statics with no
 * logic here, so their values come from whatever code assigns them.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using JalsaRio.Storable;

namespace VentityGlobals
{
    public static class AppInfo
    {
        public static readonly string AppName = "Ventity";
        /// <summary>
        /// Built with a Windows backslash separator, giving the user's local application data
        /// folder plus the application name.
        /// </summary>
        public static readonly string AppDataDirPath = 
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + AppName;
    }


    public static class AppGlobals
    {
        /// <summary>
        /// Resolves to the application data folder, then a file named after the application with a
        /// "Config.xml" suffix.
        /// </summary>
        private static readonly string PrefsFilePath = AppInfo.AppDataDirPath + @"\" + AppInfo.AppName + "Config.xml";
        public static readonly Version AppVersion = new Version("5.3.0");
        public static readonly Size DefaultEditorSize = new Size(500, 350);

        /// <summary>
        /// License file path under local application data, in its own subfolder rather than in
        /// AppDataDirPath.
        /// </summary>
        public static string _licenseFile =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AuthenticatedApp\\AuthenticatedVentity.lic";


        public enum TypeOfLicense { Trial, Evaluation, Paid, Academic, Group, Beta }

        /// <summary>
        /// The licensing state fields start at their defaults (false, 0, null, Trial) until some
        /// caller assigns them.
        /// </summary>
        public static bool IsLicensed;
        public static int DaysInUse;
        public static int TrialDays;
        public static string Website;
        public static TypeOfLicense LicenseType;

        public const string LICENSE_PARAMETERS = @"<AuthenticatedLicenseParameters>
                <EncryptedLicenseParameters>
                  <ProductName>Ventity</ProductName>
                  <RSAKeyValue>
                    <Modulus>LICENSE_RSA_MODULUS_PLACEHOLDER</Modulus>
                    <Exponent>AQAB</Exponent>
                  </RSAKeyValue>
                  <DesignSignature>LICENSE_DESIGN_SIGNATURE_PLACEHOLDER</DesignSignature>
                  <RuntimeSignature>LICENSE_RUNTIME_SIGNATURE_PLACEHOLDER</RuntimeSignature>
                  <KeyStrength>10</KeyStrength>
                  <ChecksumProductInfo>True</ChecksumProductInfo>
                  <TextEncoding>Base32</TextEncoding>
                  <ShortSerialNo>False</ShortSerialNo>
                </EncryptedLicenseParameters>
                <BlockTerminalServices>True</BlockTerminalServices>
                <DisableExpiredLicenses>True</DisableExpiredLicenses>
                <AuthenticationServerURL>http://license.example/Authenticate/AuthenticationService.asmx</AuthenticationServerURL>
                <ServerRSAKeyValue>
                  <Modulus>SERVER_RSA_MODULUS_PLACEHOLDER</Modulus>
                  <Exponent>AQAB</Exponent>
                </ServerRSAKeyValue>
              </AuthenticatedLicenseParameters>";
        public static int serialno;

        public static string AppVersionStr
        {
            get {
                // Shows the build component only when it is non-zero; with the version 5.3.0 the
                // build is 0, so two components are used and the result is "5.3".
                int i = AppVersion.Build > 0 ? 3 : 2;
                return AppVersion.ToString(i); ;
            }
        }

        /// <summary>
        /// Fixed at false, so every check on this flag takes the disabled path.
        /// </summary>
        public static bool ConveyorsEnabled => false;

        public static string GetCopyrightStr()
        {
            return Assembly.GetEntryAssembly().GetCustomAttributes(false).OfType<AssemblyCopyrightAttribute>()
                .First().Copyright;
        }

        public static DateTime GetBuildDate()
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            // Counts the entry assembly's build number as days after this base date, so a build
            // number of 30 yields a date 30 days later.
            DateTime buildDate = new DateTime(2000, 1, 1);
            buildDate = buildDate.AddDays(version.Build);
            return buildDate;
        }

        private static StorableProperties _appPrefs;
 
        /// <summary>
        /// Public, mutable, shared lists, so any change a caller makes is seen by all later
        /// readers.
        /// </summary>
        public static List<string> DefaultLibraries = new List<string>
        {
            "System.dll", "System.Linq.dll", "System.Core.dll", "SynoLio.dll", "VentityGlobals.dll"
        };

        public static List<string> DefaultCodeNamespaces = new List<string>
        {
            "System", "System.Linq", "System.Text", "System.Threading.Tasks", "System.Collections.Generic", 
            "SynoLio", "SynoLio.Attributes", "SynoLio.Entity", "SynoLio.Collections", 
            "SynoLio.Model", "SynoLio.Sessions", "SynoLio.Variables", "SynoLio.Utils",
            "VentityRuntimeFunctions"
        };

        public static StorableProperties AppPreferences
        {
            get
            {
                // The prefs file is read at most once; later calls return the cached instance,
                // including any unsaved edits.
                if (_appPrefs == null)
                {
                    if (!File.Exists(PrefsFilePath))
                        _appPrefs = new StorableProperties();
                    else
                    {
                        // Only XmlException is caught, so a malformed file falls back to empty
                        // preferences, while I/O or access errors still propagate to the caller.
                        try
                        {
                            _appPrefs = StorableProperties.NewFromXmlFile(PrefsFilePath);
                        }
                        catch (XmlException)
                        {
                            _appPrefs = new StorableProperties();
                        }
                    }
                }

                return _appPrefs;
            }
        }

        public static void SaveAppPreferences()
        {
            // The folder may not exist yet on a first save; CreateDirectory does nothing if it
            // already exists.
            Directory.CreateDirectory(AppInfo.AppDataDirPath);
            AppPreferences.WriteToXmlFile(PrefsFilePath);
        }

        private static ConsolePaneWriter _consoleWriter;
        /// <summary>
        /// Created on first access and reused, so every caller writes to, and listens on, the same
        /// buffer.
        /// </summary>
        public static ConsolePaneWriter ConsoleWriter => _consoleWriter ?? (_consoleWriter = new ConsolePaneWriter());
    }
}
