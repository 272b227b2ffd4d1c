/*
 * Migrates settings left by older installs into the current settings stores. For version 5 it
 * walks the per-user local application data "RensaRix" folder breadth-first, picks the most
 * recently written folder whose name starts with a 5.x.x pattern, parses its user.config as XML
 * and copies each named setting into SettingsService, VpnService or Properties.Settings.Default.
 * For version 4 it reads two configs the same way: a service one under the system profile path and
 * a UI one under the user's folder, translating old names and numeric codes into current enums.
 * Settings are read inside their own try blocks, so one missing or malformed value is logged and
 * the rest still import. The public entry points TransferVersion5Settings and
 * ImportVersion4Settings run the imports, call Save on Properties.Settings.Default afterwards, and
 * log rather than rethrow failures.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using static RensaRix.Shared.Utilities;
using RensaRix.Models;
using RensaRix.Services;
using RensaRix.Settings;
using Logger = RensaRix.Shared.Logger;

namespace RensaRix.Shared
{
    internal class XMLParser
    {
        /// <summary>
        /// Returns the user.config path under the newest version 5 folder, or an empty string when
        /// the "RensaRix" folder is absent or holds no matching folder. The file itself is not
        /// checked here; _TransferVersion5Settings checks File.Exists before reading it.
        /// </summary>
        public static string FindVersion5UserConfigFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folder = Path.Combine(folder, "RensaRix");
            if (!Directory.Exists(folder))
                return string.Empty;

            // Breadth-first walk: a folder whose name matches is recorded and not descended into,
            // while every other folder is queued so matches nested at any depth below the root are
            // still found.
            var searchQueue = new Queue<string>();
            searchQueue.Enqueue(folder);

            var folders = new List<string>();
            while (searchQueue.Count > 0)
            {
                foreach (string subDir in Directory.GetDirectories(searchQueue.Dequeue()))
                {
                    if (Regex.IsMatch(Path.GetFileName(subDir), @"^5\.\d\.\d"))
                        folders.Add(subDir);
                    else
                        searchQueue.Enqueue(subDir);
                }
            }

            // Without any candidate there is nothing to import, and the empty string tells the
            // caller to stop.
            if(folders.Count == 0)
                return string.Empty;

            // Use the folder with the most recent write time
            string latestVersion = folders
                .OrderByDescending(folder => new DirectoryInfo(folder).LastWriteTime)
                .First();

            // Newest means the latest LastWriteTime, not the highest version number, so a "5.0.9"
            // folder touched after "5.1.2" wins.
            return Path.Combine(latestVersion, "user.config");
        }

        // Convert string to stream
        private static Stream GenerateStreamFromString(string s)
        {
            // The writer is left undisposed because disposing a StreamWriter also closes the
            // MemoryStream it wraps. Flush pushes the buffered text into the stream, and rewinding
            // to position 0 lets the reader start at the first byte. The caller owns and disposes
            // the returned stream.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// Finds the newest folder matching a 1.x.x pattern under the user's "RensaRix" folder and
        /// returns the "token" setting from its user.config. It has no guards of its own: a missing
        /// root folder, no matching folder, unparsable XML or no token setting each end in an
        /// exception that reaches the caller.
        /// </summary>
        private static string GetTokenFromVersion4()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folder = Path.Combine(folder, "RensaRix");

            var searchQueue = new Queue<string>();
            searchQueue.Enqueue(folder);

            var folders = new List<string>();
            while (searchQueue.Count > 0)
            {
                foreach (string subDir in Directory.GetDirectories(searchQueue.Dequeue()))
                {
                    if (Regex.IsMatch(Path.GetFileName(subDir), @"^1\.\d\.\d"))
                        folders.Add(subDir);
                    else
                        searchQueue.Enqueue(subDir);
                }
            }

            // Use the folder with the most recent write time
            string latestVersion = folders
                .OrderByDescending(folder => new DirectoryInfo(folder).LastWriteTime)
                .First();

            // The whole file is read and parsed in one step; malformed XML throws XmlException
            // here.
            XDocument xDocument = XDocument.Parse(File.ReadAllText(Path.Combine(latestVersion, "user.config")));

            // Descends configuration, userSettings, then the settings section, and picks the first
            // setting whose name attribute is "token". Casting a missing attribute to string
            // yields null, so setting elements without a name simply never match.
            var result = xDocument.Element("configuration")
                .Element("userSettings")
                .Element("RensaRix.Properties.Settings")
                .Descendants("setting").Where(x => (string)x.Attribute("name") == "token").FirstOrDefault();


            return result.Value;
        }

        /// <summary>
        /// Copies every version 5 setting it recognises, in a fixed order, each inside its own try.
        /// A setting absent from the file makes FirstOrDefault return null, so reading Value throws
        /// NullReferenceException; the catch logs it and the target keeps its previous value. Only
        /// default_port and last_successful_port assign a fallback in the catch. Nothing is saved
        /// here; the public wrapper saves afterwards.
        /// </summary>
        private static void _TransferVersion5Settings()
        {
            string userConfigPath = FindVersion5UserConfigFile();
            // A missing file and an empty search result both return silently, without a log entry.
            if (string.IsNullOrEmpty(userConfigPath) || !File.Exists(userConfigPath))
                return;
            Logger.Log(typeof(XMLParser), $"Version 5 user config file found at '{userConfigPath}'", false, false);
            string input = File.ReadAllText(userConfigPath);
            XDocument xDocument;
            try
            {
                // XDocument.Parse throws on malformed XML; the error is logged and the import
                // stops before any setting is touched.
                xDocument = XDocument.Parse(input);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error parsing version 5 user.config, " + ex.Message, false, false);
                return;
            }
            if (xDocument == null)
                return;
            // Starting from an empty list means that if any level of the Element chain is missing
            // (a NullReferenceException), items stays empty and the count check below ends the
            // import.
            IEnumerable<XElement> items = new List<XElement>();
            try
            {
                // Descendants is lazy, so this sequence is enumerated again by the count check and
                // by each setting lookup that follows.
                items = xDocument.Element("configuration").Element("userSettings").Element("RensaRix.Properties.Settings").Descendants("setting");
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 settings, " + ex.Message, false, false);
            }
            if (items == null || items.Count() == 0)
                return;
            try
            {
                // In a user.config, a setting element wraps a value child, so Value on the setting
                // returns the text inside that value element.
                XElement element = items.Where(x => (string)x.Attribute("name") == "token").FirstOrDefault();
                SettingsService.Instance.Token = element.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'token', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "public_key").FirstOrDefault();
                SettingsService.Instance.PublicKey = element.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'public_key', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "private_key").FirstOrDefault();
                SettingsService.Instance.PrivateKey = element.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'private_key', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "key_generation_date").FirstOrDefault();
                // DateTime.Parse uses the current culture, so a date written under a different
                // format throws FormatException and leaves KeyGenerationDate unchanged.
                VpnService.Instance.KeyGenerationDate = DateTime.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'key_generation_date', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "malware").FirstOrDefault();
                // The stored integer is cast straight to the enum; an enum cast does not check
                // range, so whatever number parses is assigned.
                SettingsService.Instance.Malware = (Malware)int.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'malware', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "connect_on").FirstOrDefault();
                SettingsService.Instance.ConnectOn = (ConnectAutomatically)int.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'connect_on', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "default_port").FirstOrDefault();
                // Same numeric cast as above; the catch differs in that any failure, including a
                // missing setting, still sets DefaultPort to LastSuccessful.
                SettingsService.Instance.DefaultPort = (DefaultPort)int.Parse(element.Value);
            }
            catch (Exception ex)
            {
                SettingsService.Instance.DefaultPort = DefaultPort.LastSuccessful;
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'default_port', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "vpn_port").FirstOrDefault();
                SettingsService.Instance.VpnPort = int.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'vpn_port', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "last_successful_port").FirstOrDefault();
                SettingsService.Instance.LastSuccessfulPort = int.Parse(element.Value);
            }
            catch (Exception ex)
            {
                // When the stored port is missing or not an integer, the first entry of
                // VpnService.AvailablePorts is used instead.
                SettingsService.Instance.LastSuccessfulPort = VpnService.AvailablePorts[0];
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'last_successful_port', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "local_network_access").FirstOrDefault();
                // bool.Parse accepts "True" or "False" in any letter case, with surrounding
                // whitespace allowed; any other text throws and the old value stays.
                SettingsService.Instance.LocalNetworkAccess = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'local_network_access', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "state_selection").FirstOrDefault();
                SettingsService.Instance.StateSelection = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'state_selection', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "hide_to_tray").FirstOrDefault();
                SettingsService.Instance.HideToTray = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'hide_to_tray', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "auto_start").FirstOrDefault();
                SettingsService.Instance.AutoStart = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'auto_start', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "trusted_networks").FirstOrDefault();
                // The setting holds JSON text. Newtonsoft turns it into a list that replaces the
                // current trusted networks, unlike the version 4 import, which appends.
                SettingsService.Instance.TrustedNetworks = JsonConvert.DeserializeObject<List<TrustedNetwork>>(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'trusted_networks', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "update_channel").FirstOrDefault();
                // uint.Parse rejects negative text with OverflowException, which is caught and
                // logged like any other failure.
                SettingsService.Instance.UpdateChannel = (ApiService.Channel)uint.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'update_channel', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "kill_switch").FirstOrDefault();
                SettingsService.Instance.KillSwitch = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'kill_switch', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "SettingsImportAttempted").FirstOrDefault();
                // Written to the application's own settings object; TransferVersion5Settings calls
                // Save on it after this method returns.
                RensaRix.Properties.Settings.Default.SettingsImportAttempted = bool.Parse(element.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'SettingsImportAttempted', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "VPN_FavoriteRegions").FirstOrDefault();
                XmlSerializer serializer = new XmlSerializer(typeof(StringCollection));
                // The value element's first child is the serialized collection, normally an
                // ArrayOfString element. It is turned back into XML text and streamed through
                // XmlSerializer for StringCollection. An empty value element has no first node, so
                // the call throws and is logged.
                using (Stream stream = GenerateStreamFromString(element.Element("value").FirstNode.ToString()))
                {
                    RensaRix.Properties.Settings.Default.VPN_FavoriteRegions = (StringCollection)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'VPN_FavoriteRegions', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "VPN_ConfirmedSelectedRegion").FirstOrDefault();
                RensaRix.Properties.Settings.Default.VPN_ConfirmedSelectedRegion = element.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'VPN_ConfirmedSelectedRegion', " + ex.Message, false, false);
            }
            try
            {
                XElement element = items.Where(x => (string)x.Attribute("name") == "LoginData").FirstOrDefault();
                RensaRix.Properties.Settings.Default.LoginData = element.Value;
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), "Error reading version 5 setting 'LoginData', " + ex.Message, false, false);
            }
        }

        /// <summary>
        /// Imports the service-side version 4 settings from a fixed path under the Windows system
        /// profile, choosing the newest 4.x.x folder in the same breadth-first way. If the process
        /// cannot read that location, Directory.GetDirectories throws outside any try here, and
        /// ImportVersion4Settings logs it.
        /// </summary>
        private static void ImportVersion4SvcSettings()
        {
            string folder = "C:\\Windows\\System32\\config\\systemprofile\\AppData\\Local\\RensaRixSvc";
            if (!Directory.Exists(folder))
                return;

            var searchQueue = new Queue<string>();
            searchQueue.Enqueue(folder);

            var folders = new List<string>();
            while (searchQueue.Count > 0)
            {
                foreach (string subDir in Directory.GetDirectories(searchQueue.Dequeue()))
                {
                    if (Regex.IsMatch(Path.GetFileName(subDir), @"^4\.\d\.\d"))
                        folders.Add(subDir);
                    else
                        searchQueue.Enqueue(subDir);
                }
            }

            if (folders.Count == 0)
                return;

            // Use the folder with the most recent write time
            string latestVersion = folders
                .OrderByDescending(folder => new DirectoryInfo(folder).LastWriteTime)
                .First();


            string filePath = Path.Combine(latestVersion, "user.config");
            if(!File.Exists(filePath))
                return;

            string xmlInput = File.ReadAllText(filePath);
            XDocument xDocument;
            try
            {
                xDocument = XDocument.Parse(xmlInput);
            }
            catch (Exception ex)
            {
                // Unlike the version 5 import, these log calls pass only the type and message.
                Logger.Log(typeof(XMLParser), $"Error parsing version 4 user.config, {ex.Message}");
                return;
            }

            if(xDocument == null)
                return;

            // There is no empty check after this, so with no settings each lookup below fails on
            // its own and logs a separate error.
            IEnumerable<XElement> items = new List<XElement>();
            try
            {
                items = xDocument.Element("configuration")
               .Element("userSettings")
               .Element("RensaRixSvc.Properties.Settings")
               .Descendants("setting");
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 svc settings, {ex.Message}");
            }
            
            // Read the LoginData and Token
            try
            {
                // LoginData holds JSON text, read by plain string search: for each key it finds
                // key followed by quote-colon-quote and takes the text up to the next quote. With
                // {"id":"42",...}, start for "id" is the key's index plus 2 plus 3, the first "4",
                // and end is the quote after "42". Values land in data in the same order as vals,
                // and the initializer below relies on that order.
                XElement loginDataElement = items.Where(x => (string)x.Attribute("name") == "LoginData").FirstOrDefault();
                List<string> data = new List<string>();
                List<string> vals = new List<string>()
                        { "id", "token", "name", "firstName", "lastName", "email" };
                foreach (string val in vals)
                {
                    int start = loginDataElement.Value.IndexOf(val + "\":\"") + val.Length + 3;
                    int end = loginDataElement.Value.IndexOf("\"", start);
                    data.Add(loginDataElement.Value.Substring(start, end - start));

                    // The token reaches SettingsService as soon as it is extracted, so it is kept
                    // even when a later key or the boolean fails and LoginData is not set.
                    if (val == "token")
                        SettingsService.Instance.Token = data.Last();
                }
                {
                    // authyEnabled is an unquoted boolean, so the offset adds 2 for the closing
                    // quote and the colon, and the value runs to the next "}". In
                    // "authyEnabled":true} this yields "true". If another member followed it, the
                    // text would include a comma, and bool.Parse would throw, skipping the
                    // LoginData assignment.
                    int start = loginDataElement.Value.IndexOf("authyEnabled\":") + "authyEnabled".Length + 2;
                    int end = loginDataElement.Value.IndexOf("}", start);
                    data.Add(loginDataElement.Value.Substring(start, end - start));
                }
                
                // data[6] is the authyEnabled text taken after the loop, so indices 0 to 5 match
                // the key list and 6 the boolean.
                ApiService.Instance.LoginData = new AuthenticationModel
                {
                    id = data[0],
                    token = data[1],
                    name = data[2],
                    firstName = data[3],
                    lastName = data[4],
                    email = data[5],
                    authyEnabled = bool.Parse(data[6])
                };
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 setting LoginData and Token, {ex.Message}");
            }
            
            // Auto Connect On
            {
                // Number is reused by the AutoConnect and VPNPlus blocks.
                int Number;
                try
                {
                    // A missing AutoConnect setting gives null here, and reading Value throws; the
                    // catch logs it and ConnectOn keeps its value.
                    XElement autoConnectElement = items.Where(x => (string)x.Attribute("name") == "AutoConnect")?.FirstOrDefault();
                    Number = int.Parse(autoConnectElement.Value);
                    // Old codes 0 to 3 map to the four modes; any other integer matches no case
                    // and leaves ConnectOn unchanged.
                    switch (Number)
                    {
                        case 0:
                            SettingsService.Instance.ConnectOn = ConnectAutomatically.Off;
                            break;
                        case 1:
                            SettingsService.Instance.ConnectOn = ConnectAutomatically.OnWirelessNetwork;
                            break;
                        case 2:
                            SettingsService.Instance.ConnectOn = ConnectAutomatically.OnUntrustedNetworks;
                            break;
                        case 3:
                            SettingsService.Instance.ConnectOn = ConnectAutomatically.Always;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting AutoConnect, {ex.Message}");
                }

                // Local Network Access
                try
                {
                    // The old split tunnelling flag maps directly onto local network access.
                    XElement splitTunnelingElement = items.Where(x => (string)x.Attribute("name") == "SplitTunneling")?.FirstOrDefault();
                    SettingsService.Instance.LocalNetworkAccess = bool.Parse(splitTunnelingElement.Value);
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting SplitTunneling, {ex.Message}");
                }

                // Kill Switch
                try
                {
                    XElement killSwitchElement = items.Where(x => (string)x.Attribute("name") == "KillSwitchStatus")?.FirstOrDefault();
                    // Only the integer 1 turns the kill switch on; 0, 2 or any other integer turns
                    // it off, and non-numeric text throws and leaves the current value.
                    SettingsService.Instance.KillSwitch = int.Parse(killSwitchElement.Value) == 1;
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting KillSwitch, {ex.Message}");
                }

                // Trusted Networks
                try
                {
                    // The setting holds a serialized ArrayOfString; every string element inside it
                    // becomes one entry. If the setting is absent, FirstOrDefault yields null and
                    // the chain throws before anything is added.
                    IEnumerable<XElement> trustedNetworksElements = items.Where(x => (string)x.Attribute("name") == "TrustedNetworks")
                        .FirstOrDefault().Descendants("ArrayOfString").Elements("string");
                    // Entries are appended to the current list rather than replacing it, and no
                    // duplicate check is made, so importing twice lists each network twice.
                    List<TrustedNetwork> trustedNetworks = SettingsService.Instance.TrustedNetworks;
                    foreach (XElement x in trustedNetworksElements)
                    {
                        trustedNetworks.Add(new TrustedNetwork(x.Value, NetworkInterfaceType.Unknown));
                    }
                    // The list is assigned back so that the setter receives the updated list.
                    SettingsService.Instance.TrustedNetworks = trustedNetworks;
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting TrustedNetworks, {ex.Message}");
                }

                // VPN Port
                try
                {
                    // Zero means "use the last successful port". Any other number is a custom
                    // port: "443" sets DefaultPort to Custom and VpnPort to 443.
                    XElement vpnPortElement = items.Where(x => (string)x.Attribute("name") == "DefaultPort")?.FirstOrDefault();
                    int value = int.Parse(vpnPortElement.Value);
                    if (value == 0)
                    {
                        SettingsService.Instance.DefaultPort = DefaultPort.LastSuccessful;
                    }
                    else
                    {
                        SettingsService.Instance.DefaultPort = DefaultPort.Custom;
                        SettingsService.Instance.VpnPort = value;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting DefaultPort, {ex.Message}");
                }

                // Malware
                try
                {
                    // Old codes map as 0 to BlockAds, 1 to BlockMalware, 2 to BlockBoth, and 3 or
                    // any other integer to Off, so this mapping is explicit rather than a numeric
                    // cast.
                    XElement malwareElement = items.Where(x => (string)x.Attribute("name") == "VPNPlus")?.FirstOrDefault();
                    Number = int.Parse(malwareElement.Value);
                    switch (Number)
                    {
                        case 0:
                            SettingsService.Instance.Malware = Malware.BlockAds;
                            break;
                        case 1:
                            SettingsService.Instance.Malware = Malware.BlockMalware;
                            break;
                        case 2:
                            SettingsService.Instance.Malware = Malware.BlockBoth;
                            break;
                        case 3:
                            SettingsService.Instance.Malware = Malware.Off;
                            break;
                        default:
                            SettingsService.Instance.Malware = Malware.Off;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(typeof(XMLParser),$"Error reading version 4 setting VPNPlus, {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Imports the UI-side version 4 settings from the newest 4.x.x folder under the user's
        /// "RensaRix" folder, reading the UI settings section. Only StateSelection and HideToTray
        /// are taken from it.
        /// </summary>
        private static void ImportVersion4UISettings()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folder = Path.Combine(folder, "RensaRix");
            if (!Directory.Exists(folder))
                return;

            var searchQueue = new Queue<string>();
            searchQueue.Enqueue(folder);

            var folders = new List<string>();
            while (searchQueue.Count > 0)
            {
                foreach (string subDir in Directory.GetDirectories(searchQueue.Dequeue()))
                {
                    if (Regex.IsMatch(Path.GetFileName(subDir), @"^4\.\d\.\d"))
                        folders.Add(subDir);
                    else
                        searchQueue.Enqueue(subDir);
                }
            }

            // No version 4 UI folder means nothing to import, and no log entry is written.
            if (folders.Count == 0)
                return;

            // Use the folder with the most recent write time
            string latestVersion = folders
                .OrderByDescending(folder => new DirectoryInfo(folder).LastWriteTime)
                .First();


            string filePath = Path.Combine(latestVersion, "user.config");
            if (!File.Exists(filePath))
                return;

            string xmlInput = File.ReadAllText(filePath);
            XDocument xDocument;
            try
            {
                xDocument = XDocument.Parse(xmlInput);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error parsing version 4 user.config, {ex.Message}");
                return;
            }

            if (xDocument == null)
                return;

            // As in the service import, a missing section leaves this list empty, and each lookup
            // below then logs its own error.
            IEnumerable<XElement> items = new List<XElement>();
            try
            {
                items = xDocument.Element("configuration")
               .Element("userSettings")
               .Element("RensaRixUI.Properties.Settings")
               .Descendants("setting");
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 ui settings, {ex.Message}");
            }


            // State selection
            try
            {
                XElement stateSelectionElement = items.Where(x => (string)x.Attribute("name") == "StateSelection")?.FirstOrDefault();
                // bool.Parse needs "True" or "False"; anything else is logged and the current
                // value is kept.
                SettingsService.Instance.StateSelection = bool.Parse(stateSelectionElement.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 setting StateSelection, {ex.Message}");
            }


            // Hide to tray
            try
            {
                XElement hideToTrayElement = items.Where(x => (string)x.Attribute("name") == "HideToTray")?.FirstOrDefault();
                SettingsService.Instance.HideToTray = bool.Parse(hideToTrayElement.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 setting HideToTray, {ex.Message}");
            }
        }

        /// <summary>
        /// Runs the service import, then the UI import, each followed by Save and each in its own
        /// try, so the UI settings are still imported when the service path throws, for example on
        /// access to the system profile.
        /// </summary>
        public static void ImportVersion4Settings()
        {
            try
            {
                ImportVersion4SvcSettings();
                // Save runs only if the service import returned normally; when it throws, this
                // save is skipped and the catch logs the error.
                RensaRix.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 svc settings, {ex.Message}");
            }
            

            try
            {
                ImportVersion4UISettings();
                RensaRix.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 4 ui settings, {ex.Message}");
            }
        }

        /// <summary>
        /// Any exception escaping _TransferVersion5Settings, such as one from the folder search or
        /// from reading the file, skips Save and is logged here instead of reaching the caller.
        /// </summary>
        public static void TransferVersion5Settings()
        {
            try
            {
                _TransferVersion5Settings();
                RensaRix.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.Log(typeof(XMLParser), $"Error reading version 5 settings, {ex.Message}");
            }
        }
    }
}
