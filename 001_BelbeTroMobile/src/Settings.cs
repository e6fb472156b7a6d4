/*
 * Supplies app-wide configuration as static properties that read values lazily from XML files
 * embedded in the assembly and keep them in static backing fields. The environment and base URL
 * come from the config resource. Branding values come from the whitelabel resource, under the
 * element named by WhiteLabel, with built-in defaults when WhiteLabel is empty. Each value is
 * cached on first read, so WhiteLabel must be set before any branding property is read, or the
 * default stays. Every lookup goes through the static GetConfigValue wrappers, which create a
 * Settings instance and parse the whole resource again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BelbeTro.Mobile
{
    public class Settings
    {
        /// <summary>
        /// An empty string means "not loaded". The getters test IsNullOrEmpty, so a config value
        /// that is missing or empty is read from the resource again on every get.
        /// </summary>
        static string _EnvironmentString = "", _BaseUrl = "";

        public static string EnvironmentString
        {
            get
            {
                if (string.IsNullOrEmpty(_EnvironmentString))
                {
                    _EnvironmentString = GetConfigValue("config", "", "EnvironmentString");
                }
                return _EnvironmentString;
            }
            set => _EnvironmentString = value;
        }

        public static string BaseUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_BaseUrl))
                {
                    _BaseUrl = GetConfigValue("config", "", "BaseUrl");
                }
                return _BaseUrl;
            }
            set => _BaseUrl = value;
        }
        /// <summary>
        /// These are relative paths with bracketed tokens such as [userguid]; this class never
        /// replaces the tokens.
        /// </summary>
        public static string MessagingUrl = "/app/messaging?userguid=[userguid]&sessionId=[sessionId]";
        public static string NotificationUrl = "/app/alertNotifications/alerts?userguid=[userguid]&sessionId=[sessionId]&alertQueueId=[alertQueueId]";
        public static string DriverAllocationUrl = "/app/driver/DriverAllocationLoad?userguid=[userguid]&sessionId=[sessionId]";
        public static string WelcomeUrl = "/app/Welcome/Welcome?userguid=[userguid]&sessionId=[sessionId]";

        /// <summary>
        /// Zero means "not yet resolved". If the whitelabel value is missing or is not an integer,
        /// TryParse leaves 0, so the next get reads the resource again.
        /// </summary>
        private static int _LanguageOptionId = 0;
        public static int LanguageOptionId
        {
            get
            {
                if (_LanguageOptionId == 0)
                {
                    if (string.IsNullOrEmpty(WhiteLabel))
                    {
                        _LanguageOptionId = 67;
                    }
                    else
                    {
                        int.TryParse(GetConfigValue("whitelabel", WhiteLabel, "LanguageOptionId"), out _LanguageOptionId);
                    }
                }
                return _LanguageOptionId;
            }
            set => _LanguageOptionId = value;
        }
        private static string _BaseColor;
        public static string BaseColor
        {
            get
            {
                // Here null, not empty, means "not loaded", so an empty config result is cached as
                // the colour.
                if (_BaseColor == null)
                {
                    _BaseColor = string.IsNullOrEmpty(WhiteLabel) ? "#2a2e31" : GetConfigValue("whitelabel", WhiteLabel, "BaseColor");
                }
                return _BaseColor;
            }
            set => _BaseColor = value;
        }

        private static string _LoginPageStyle;

        public static string LoginPageStyle
        {
            get
            {
                if (_LoginPageStyle == null)
                {
                    // The value is lower-cased, so "Dark" in the XML reads as "dark". ReturnValue
                    // gives "" rather than null on failure, so ToLower always has a string.
                    _LoginPageStyle = string.IsNullOrEmpty(WhiteLabel) ? "" : GetConfigValue("whitelabel", WhiteLabel, "LoginPageStyle").ToLower();
                }
                return _LoginPageStyle;
            }
            set => _LoginPageStyle = value;
        }

        private static string _LoginIconHeight;

        public static string LoginIconHeight
        {
            get
            {
                if (_LoginIconHeight == null)
                {
                    // The icon sizes and margin are kept as strings, not numbers; this class does
                    // not parse them.
                    _LoginIconHeight = string.IsNullOrEmpty(WhiteLabel) ? "100" : GetConfigValue("whitelabel", WhiteLabel, "LoginIconHeight");
                }
                return _LoginIconHeight;
            }
            set => _LoginIconHeight = value;
        }

        private static string _LoginIconWidth;

        public static string LoginIconWidth
        {
            get
            {
                if (_LoginIconWidth == null)
                {
                    _LoginIconWidth = string.IsNullOrEmpty(WhiteLabel) ? "100" : GetConfigValue("whitelabel", WhiteLabel, "LoginIconWidth");
                }
                return _LoginIconWidth;
            }
            set => _LoginIconWidth = value;
        }

        private static string _LoginIconMargin;

        public static string LoginIconMargin
        {
            get
            {
                if (_LoginIconMargin == null)
                {
                    _LoginIconMargin = string.IsNullOrEmpty(WhiteLabel) ? "0,75,0,0" : GetConfigValue("whitelabel", WhiteLabel, "LoginIconMargin");
                }
                return _LoginIconMargin;
            }
            set => _LoginIconMargin = value;
        }

        public const int SessionDefaultTimespan = 15;
        public const int CounterDefaultTimespan = 1;

        private static string _WhiteLabel;

        public static string WhiteLabel
        {
            get => _WhiteLabel;
            set
            {
                // The name is kept only when it has more than three dot-separated parts. "a.b.c.d"
                // splits into 4 and is kept; "a.b.c" splits into 3 and becomes empty, which sends
                // every branding getter to its default.
                _WhiteLabel = value.Split('.').Count() > 3 ? value : "";
            }
        }


        /// <summary>
        /// The three-argument lookup gets WhiteLabel or "" as xmlelement. Whitelabel values
        /// therefore live in a child element named after the label, and config values sit directly
        /// under the root.
        /// </summary>
        internal static string GetConfigValue(string section, string xmlelement, string key)
        {
            var settings = new Settings();
            return settings.ReturnValue(section, xmlelement, key);
        }
        /// <summary>
        /// These are the attribute-based lookups; unlike the three-argument form, they do not catch
        /// exceptions.
        /// </summary>
        internal static string GetConfigValue(string section, string xmlattribute, string xmlattributevalue, string key)
        {
            var settings = new Settings();
            return settings.ReturnValue(section, xmlattribute, xmlattributevalue, key);
        }
        internal static List<XElement> GetConfigValueList(string section, string xmlattribute, string xmlattributevalue)
        {
            var settings = new Settings();
            return settings.ReturnValueList(section, xmlattribute, xmlattributevalue);
        }
        internal string ReturnValue(string section, string xmlelement, string key)
        {
            try
            {
                var type = this.GetType();
                var assembly = typeof(Settings).GetTypeInfo().Assembly;
                // When called through GetConfigValue, GetType() is Settings, so the names resolve
                // to BelbeTro.Mobile.config.xml and BelbeTro.Mobile.whitelabel.xml. The root
                // element must have the same name as the section.
                var resource = $"{type.Namespace}.{section}.xml";
                using (var stream = assembly.GetManifestResourceStream(resource))
                using (var reader = new System.IO.StreamReader(stream))
                {
                    var root = XDocument.Parse(reader.ReadToEnd()).Element(section);
                    var element = !string.IsNullOrEmpty(xmlelement) ? root.Element(xmlelement): root;
                    // A missing key element or a missing resource throws inside the try and yields
                    // "". A missing xmlelement also yields "", through the null check.
                    return element == null ? "" : element.Element(key).Value;
                }
            }
            catch
            {
                return "";
            }
        }

        internal string ReturnValue(string section, string xmlattribute, string xmlattributevalue, string key)
        {
            var type = this.GetType();
            var assembly = typeof(Settings).GetTypeInfo().Assembly;
            var resource = $"{type.Namespace}.{section}.xml";
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var reader = new System.IO.StreamReader(stream))
            {
                // Takes the first element in document order whose xmlattribute attribute equals
                // the value. Elements without that attribute cast to null and never match a
                // non-null value.
                var element = XDocument.Parse(reader.ReadToEnd()).Descendants()
                                .Where(x => (string)x.Attribute(xmlattribute) == xmlattributevalue)
                                .FirstOrDefault();
                return element == null ? "" : element.Element(key).Value;
            }
        }
        internal List<XElement> ReturnValueList(string section, string xmlattribute, string xmlattributevalue)
        {
            var type = this.GetType();
            var resource = $"{type.Namespace}.{section}.xml";
            using (var stream = type.Assembly.GetManifestResourceStream(resource))
            using (var reader = new System.IO.StreamReader(stream))
            {
                var element = XDocument.Parse(reader.ReadToEnd()).Descendants()
                                .Where(x => (string)x.Attribute(xmlattribute) == xmlattributevalue)
                                .FirstOrDefault();

                // Returns the direct children of the matched element; a match is required, because
                // element is dereferenced here without a null check.
                return element.Elements().ToList();
            }
        }

    }
}
