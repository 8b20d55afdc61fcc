/*
 * Loads UI strings for a chosen culture from encoded XML files in the Localization folder next to
 * the executable, tracks the current language and measurement unit, and notifies bindings through
 * PropertyChanged and UnitChanged. The constructor scans that folder for usable languages, then
 * picks a start culture in this order: the per-user registry setting, the install-time registry
 * setting, the thread UI culture and its relatives, English, and finally the first file found.
 * Setting CurrentLanguage decodes and parses the matching file into Dict, saves the choice per
 * user when allowed, and reverts when the file's protection check fails. Files whose root carries
 * a protection attribute load only when a registry value matches an MD5 hash built from serial
 * number, language, attribute and product ID. Lookups in Dict that miss fall back to an English
 * table and then to the key itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Xml;

namespace ELLocalization
{
    public class MyLocalization : INotifyPropertyChanged
    {
        /// <summary>
        /// Dictionary for localized strings
        /// </summary>
        public class MyDictionary : Dictionary<string, string>
        {
            // secondary dictionary wich is always localized to try
            // if string is not found in primary dictionary
            // in case English UI but localization is switched to another one
            private Dictionary<string, string> _en;

            /// <summary>
            /// Hides the base indexer for reads through a MyDictionary-typed reference. Lookup
            /// order is the loaded language, then the English table, then the key itself, so a
            /// missing entry "Save" displays as "Save" rather than throwing KeyNotFoundException.
            /// There is no setter here, so entries are written through Add.
            /// </summary>
            public new string this[string key]
            {
                get
                {
                    if (this.ContainsKey(key))
                        return base[key];

                    // The English table is loaded lazily, on the first miss only.
                    if (_en == null)
                        LoadLocString_En();
                    if (_en != null && _en.ContainsKey(key))
                        return _en[key];

                    return key;
                }
            }

            private void LoadLocString_En()
            {
                // _en is assigned before the file is read, so a failed or partial load leaves an
                // empty or partly filled table and is not retried.
                _en = new Dictionary<string, string>();
                try
                {
                    var doc = new XmlDocument();
                    // Reads the same encoded format as the current-language files, but no
                    // protection check is applied to this file.
                    var b = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", "Localization.en.loc"));
                    var b1 = MyLocalization.DecodeXML(b);
                    var res = System.Text.Encoding.UTF8.GetString(b1);
                    doc.LoadXml(res);
                    // Each child of the root must carry key and text attributes. A duplicate key,
                    // or a child without them, throws, and the catch keeps whatever was added
                    // before that point.
                    for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
                    {
                        _en.Add(doc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("key").Value,
                           doc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("text").Value);
                    }
                }
                catch (Exception e)
                {

                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Localized strings
        /// </summary>
        private MyDictionary _Dict;
        /// <summary>
        /// Assigned only in the constructor. TryLocalizeProgram refills the same instance and
        /// raises the change itself, because Clear and Add give no notification.
        /// </summary>
        public MyDictionary Dict
        {
            get
            {
                return _Dict;
            }
            set
            {
                _Dict = value;
                OnPropertyChanged(nameof(Dict));
            }
        }

        private Unit _CurrentUnit;
        /// <summary>
        /// Starts unset. Every assignment raises UnitChanged, even when the same unit is assigned
        /// again.
        /// </summary>
        public Unit CurrentUnit
        {
            get { return _CurrentUnit; }
            set
            {
                _CurrentUnit = value;
                OnUnitChanged();
            }
        }

        public event EventHandler UnitChanged;
        public void OnUnitChanged()
        {
            if (UnitChanged != null)
                UnitChanged(this, EventArgs.Empty);
        }

        private List<Unit> _Units;
        /// <summary>
        /// Set once in the constructor to two entries, built from the factors 1 and 25.4 with the
        /// labels mm and in.
        /// </summary>
        public List<Unit> Units
        {
            get { return _Units; }
            private set { _Units = value; }
        }
        



        /// <summary>
        /// Current culture
        /// </summary>
        private CultureInfo currentLanguage;
        public CultureInfo CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Compares references, since CultureInfo has no == overload. A different instance
                // of the same culture therefore still passes and reloads its file.
                if (value != currentLanguage)
                {
                    var oldLang = currentLanguage;
                    // The field is updated before loading because TryLocalizeProgram builds the
                    // file name from CurrentLanguage.
                    currentLanguage = value;

                    if (TryLocalizeProgram())
                    {
                        // Only a successful load is persisted to the user registry and applied as
                        // the UI culture, and only for the calling thread.
                        if (canUserChangeLang)
                            SetLocalizationSettingsByUser(currentLanguage, productID);
                        System.Threading.Thread.CurrentThread.CurrentUICulture = value;
                    }
                    else
                    {
                        // A failed protection check with no previous language (the first call,
                        // from the constructor) retries with English through this same setter.
                        // That nested call raises its own notifications before the outer call
                        // raises them again.
                        if (oldLang is null)
                            // current localization is corrupt, so switch to default
                            this.CurrentLanguage = CultureInfo.GetCultureInfo("en");
                        else
                        {
                            // With a previous language, Dict still holds the previous table
                            // because loading stopped before Clear, so the message comes from it.
                            // The setter is then re-entered to restore the old culture, which
                            // reloads its file.
                            System.Windows.Forms.MessageBox.Show(Dict["LocalozationIsBlocked"]);
                            CurrentLanguage = oldLang;
                        }
                    }
                    // Raised for every accepted change, including after the nested calls above.
                    // FlowDir is raised too because it is derived from CurrentLanguage.
                    OnPropertyChanged("CurrentLanguage");
                    OnPropertyChanged(nameof(FlowDir));
                }
            }
        }


        /// <summary>
        /// Available languages
        /// </summary>
        private List<CultureInfo> langs;
        /// <summary>
        /// Filled once by GetAvailableCultures. Holds only cultures whose file passed
        /// CheckLocalization at startup.
        /// </summary>
        public List<CultureInfo> Langs
        {
            get { return langs; }
        }

        private List<MyCultureInfo> myLangs;
        public List<MyCultureInfo> MyLangs
        {
            get
            {
                // Rebuilt on every read, so each call returns a new list of new objects, created
                // from the LCIDs in the same order as Langs.
                myLangs = new List<MyCultureInfo>();
                foreach (CultureInfo l in langs )
                {
                    myLangs.Add(new MyCultureInfo(l.LCID));
                }
                return myLangs;
            }
        }

        /// <summary>
        /// Current UI flow direction (usefull for RTL languages)
        /// </summary>
        public FlowDirection FlowDir
        {
            get
            {
                // For example, ar-SA reports IsRightToLeft and yields RightToLeft, while en yields
                // LeftToRight.
                if (!CurrentLanguage.TextInfo.IsRightToLeft)
                    return FlowDirection.LeftToRight;
                else
                    return FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Used both as a registry subkey name and as part of the protection hash.
        /// </summary>
        private string productID;
        public string ProductID { get { return productID; } }
        /// <summary>
        /// When false, language changes apply only in memory and are not written to the registry.
        /// </summary>
        private bool canUserChangeLang;

        /// <summary>
        /// Primary object for localization management
        /// </summary>
        /// <param name="productID">ID of application for registry keys and WMI</param>
        /// <param name="canUserChangeLanguage">If true it will save current UI language to HKCU registry.</param>
        public MyLocalization(string productID, bool canUserChangeLanguage)
        {
            // The order below matters. productID and canUserChangeLang must be set, langs filled
            // and Dict created before the first CurrentLanguage assignment, because the setter
            // reads all four.
            Units = new List<Unit>() { new Unit(1, "mm"), new Unit(25.4,"in") };
            this.productID = productID;
            this.canUserChangeLang = canUserChangeLanguage;
            // Both registry lookups return null on any failure, which sends selection down the
            // fallback chain.
            var InstalationCulture = GetInstalationCulture(productID);
            var UserSettingsCulture = GetLocalizationSettingsByUser(productID);

            GetAvailableCultures();
            Dict = new MyDictionary();

            // A saved per-user choice wins, but only when a file for that exact culture name
            // passed the startup check.
            if (UserSettingsCulture != null && langs.Any(s => s.Name == UserSettingsCulture.Name))
            {
                CurrentLanguage = UserSettingsCulture;
            }
            else
            {
                var currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                if (InstalationCulture != null && langs.Any(s => s.Name == InstalationCulture.Name))
                {
                    CurrentLanguage = InstalationCulture;
                }
                else if (langs.Any(s => s.Name == currentUICulture.Name))
                {
                    CurrentLanguage = currentUICulture;
                }
                else if (langs.Any(s => s.Name == currentUICulture.Parent.Name))
                {
                    // Parent match: with UI culture de-AT and only Localization.de.loc present, de
                    // is chosen.
                    CurrentLanguage = langs.Find(s => s.Name == currentUICulture.Parent.Name);
                }
                else if (langs.Any(s => s.Parent.Name == currentUICulture.Parent.Name))
                {
                    // Sibling match: with UI culture de-AT and only de-DE available, both share
                    // the parent de, so the first such entry in langs is chosen.
                    CurrentLanguage = langs.Find(s => s.Parent.Name == currentUICulture.Parent.Name);
                }
                else if (langs.Any(s => s.Name == "en"))
                {
                    CurrentLanguage = CultureInfo.GetCultureInfo("en");
                }
                else
                {
                    // Requires at least one usable file; with an empty langs this index throws.
                    CurrentLanguage = langs[0];
                }
            }
        }


        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Tries to localize whole program by reading .\Localization folder
        /// </summary>
        /// <returns>Whether the localization succeeded or not</returns>
        private bool TryLocalizeProgram()
        {
            var doc = new XmlDocument();
            // The file name comes from CurrentLanguage.Name, e.g. Localization.fr-FR.loc. A
            // missing or unparsable file throws out of this method and out of the CurrentLanguage
            // setter, unlike CheckLocalization, which catches.
            var b = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", "Localization." + CurrentLanguage.Name + ".loc"));
            var b1 = MyLocalization.DecodeXML(b);
            var res = System.Text.Encoding.UTF8.GetString(b1);
            doc.LoadXml(res);
            // When the protection check fails, Dict is left untouched, so the previous strings
            // stay in effect.
            if (doc.DocumentElement.HasAttribute("protection"))
            {
                if (doc.DocumentElement.HasAttribute("protection") && !CheckProtection(doc.DocumentElement.GetAttribute("protection"), CurrentLanguage.Name))
                {
                    return false;
                }
            }
            // Refills the existing instance. A duplicate key, or a child lacking key or text,
            // throws here after Clear, leaving Dict partly filled.
            Dict.Clear();
            for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
            {
                Dict.Add(doc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("key").Value,
                   doc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("text").Value);
            }
            // Needed because Clear and Add raise no notifications, so bindings on Dict entries
            // would otherwise keep showing old text.
            OnPropertyChanged("Dict");
            return true;
        }

        private bool CheckLocalization(string path, string lang)
        {
            // Same decode, parse and protection steps as TryLocalizeProgram, but Dict is not
            // touched. Any read, decode or XML error yields false, so GetAvailableCultures skips
            // the file.
            try
            {
                var doc = new XmlDocument();
                var b = File.ReadAllBytes(path);
                var b1 = MyLocalization.DecodeXML(b);
                var res = System.Text.Encoding.UTF8.GetString(b1);
                doc.LoadXml(res);
                if (doc.DocumentElement.HasAttribute("protection"))
                {
                    if (doc.DocumentElement.HasAttribute("protection") && !CheckProtection(doc.DocumentElement.GetAttribute("protection"), lang))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
            }
            return false;
        }

        private bool CheckProtection(string protection, string lang)
        {
            // Passes only when a value exists under the product's subkey for this language and
            // equals the lowercase hex MD5 of serial number, language name, protection attribute
            // and product ID, concatenated in that order. A missing value or any exception gives
            // false.
            try
            {
                var val = (string)RegistryAccess.RegistryHelper.ReadValue(@"SOFTWARE\Bellenex Group\" + productID + "\\" + lang, "");
                if (val != null)
                {
                    // One product ID selects a different helper for the serial number; both
                    // helpers are called with productID.
                    var snS = productID == "ElBraille" ? GetElBrailleSNHelper.GetSN_S(productID) : GetSNHelper.GetSN_S(productID);
                    var hash = GetMd5Hash(snS + lang + protection + productID);
                    // string.Compare is case-sensitive here, so a stored upper-case digest never
                    // matches.
                    return string.Compare(val, hash) == 0 ? true : false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        static string GetMd5Hash(string input)
        {
            // Returns 32 lowercase hex characters, two for each of the 16 digest bytes; for
            // example, the byte 0x0A becomes "0a".
            byte[] data = System.Text.Encoding.UTF8.GetBytes(input);
            var md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash = md5Hasher.ComputeHash(data);
            string hexaHash = string.Empty;

            foreach (byte b in hash)
                hexaHash += string.Format("{0:x2}", b);
            return hexaHash;
        }

        #region Encoders/Decoders
        /// <summary>
        /// Decodes the contents of a localization file
        /// </summary>
        /// <param name="buf_xml">Encoded file contents</param>
        /// <returns>Decoded XML bytes</returns>
        static byte[] DecodeXML(byte[] buf_xml)
        {
            // Works on the reversed input. The first half of the reversed bytes (rounded up) fills
            // the even output positions and the rest fills the odd ones. Each byte is shifted by a
            // fixed constant and by its output position, and the byte cast wraps the result modulo
            // 256.
            var buf_in = buf_xml.Reverse().ToArray();
            byte[] buf_out = new byte[buf_in.Length];
            // Odd length, e.g. 5: reversed bytes 0 to 2 go to positions 0, 2 and 4, and bytes 3
            // and 4 go to positions 1 and 3.
            if (buf_xml.Length % 2 == 1)
            {
                for (int i = 0; i < buf_xml.Length / 2 + 1; i++)
                {
                    buf_out[i * 2] = (byte)(buf_in[i] - 777 + i * 2);
                }
                for (int i = buf_xml.Length / 2 + 1; i < buf_xml.Length; i++)
                {
                    buf_out[(i - buf_xml.Length / 2) * 2 - 1] = (byte)(buf_in[i] - 555 + ((i - buf_xml.Length / 2) * 2 - 1));
                }
            }
            else
            {
                // Even length, e.g. 4: reversed bytes 0 and 1 go to positions 0 and 2, and bytes 2
                // and 3 go to positions 1 and 3. An empty input gives an empty result.
                for (int i = 0; i < buf_xml.Length / 2; i++)
                {
                    buf_out[i * 2] = (byte)(buf_in[i] - 777 + i * 2);
                }
                for (int i = buf_xml.Length / 2; i < buf_xml.Length; i++)
                {
                    buf_out[(i - buf_xml.Length / 2) * 2 + 1] = (byte)(buf_in[i] - 555 + ((i - buf_xml.Length / 2) * 2 + 1));
                }
            }
            return buf_out;
        }
        #endregion

        /// <summary>
        /// Detects all cultures and check whether localization file exists for that culture
        /// </summary>
        private void GetAvailableCultures()
        {
            // A missing Localization folder throws here and the exception propagates out of the
            // constructor.
            var files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization"), "Localization.*.loc");
            langs = new List<CultureInfo>();
            foreach (var f in files)
            {
                try
                {
                    // Takes the culture name from the file name, e.g. Localization.fr-FR.loc gives
                    // fr-FR. A name that is not a valid culture throws, and the catch skips that
                    // file.
                    var culture = CultureInfo.GetCultureInfo(Path.GetFileName(f).Replace("Localization.", "").Replace(".loc", ""));
                    // Files that fail decoding, parsing or the protection check are left out, so
                    // CurrentLanguage can only be chosen from files that passed at startup.
                    if (CheckLocalization(f, culture.Name))
                       langs.Add(culture);
                }
                catch (Exception) { }
            }
        }

        private CultureInfo GetLocalizationSettingsByUser(string productID)
        {
            try
            {
                // Any failure returns null: a missing subkey (the null key is dereferenced inside
                // the try), a non-string value or an unknown culture name.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Bellenex Group\" + productID))
                {
                    string lang = (string)key.GetValue("Language");
                    if (!String.IsNullOrEmpty(lang))
                    {
                        return CultureInfo.GetCultureInfo(lang);
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        private void SetLocalizationSettingsByUser(CultureInfo lang, string productID)
        {
            try
            {
                // Opens the per-user subkey for writing, creating it if absent, and stores the
                // culture name as the string value Language, which GetLocalizationSettingsByUser
                // reads back.
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Bellenex Group\" + productID, true);
                if (key == null)
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Bellenex Group\" + productID, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.SetValue("Language", lang.Name, Microsoft.Win32.RegistryValueKind.String);
                key.Close();

            }
            catch (Exception ex)
            {
                // The failure is reported to the user, but the language change already made is
                // kept.
                System.Windows.Forms.MessageBox.Show("Error saving language settings");
            }
        }

        /// <summary>
        /// Get culture we choosed during installation
        /// </summary>
        private CultureInfo GetInstalationCulture(string productID)
        {
            try
            {
                // Reads InstallLanguage from the machine-wide product key, first at the native
                // path and then under Wow6432Node. Returns the first non-custom culture whose
                // EnglishName equals it, ignoring case; for example, "French" matches only the
                // neutral fr culture, since fr-FR is named "French (France)".
                using (var key64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Bellenex Group\" + productID))
                {
                    if (key64 != null)
                    {
                        string language = (string)key64.GetValue("InstallLanguage");
                        foreach (CultureInfo cul in CultureInfo.GetCultures(CultureTypes.AllCultures))
                        {
                            if ((cul.CultureTypes & CultureTypes.UserCustomCulture) != CultureTypes.UserCustomCulture && cul.EnglishName.Equals(language, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return cul;
                            }
                        }
                    }
                }

                // Also reached when the native key exists but its value matches no culture.
                using (var key32 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Bellenex Group\" + productID))
                {
                    if (key32 != null)
                    {
                        string language = (string)key32.GetValue("InstallLanguage");
                        foreach (CultureInfo cul in CultureInfo.GetCultures(CultureTypes.AllCultures))
                        {
                            if ((cul.CultureTypes & CultureTypes.UserCustomCulture) != CultureTypes.UserCustomCulture && cul.EnglishName.Equals(language, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return cul;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }
    }
}
