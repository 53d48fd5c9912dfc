/*
 * Decides whether the plugin is registered for this site by reading a stored licence string from
 * settings and matching it against store hosts. The constructor calls RefreshRegister, which
 * clears the public results, reads the setting, and stops early for two reserved values.
 * Otherwise, CheckRegistration may parse a dated prefix and mark the licence expired, then
 * compares a value derived from each store host with the rest of the key. Callers read the outcome
 * from IsRegisted, IsExpired, StoreUrl and ErrorMessage.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Security;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Text;

namespace MelveVo.Plugin.Misc.Articles.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// Holds the trimmed licence string from settings, not an address.
        /// </summary>
        private string ip;
        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        public string ErrorMessage = "";

        public TestDataPlugin()
        {
            RefreshRegister();
        }
        public void RefreshRegister()
        {
            // Resetting every result first means a repeated call never keeps flags from an earlier
            // check.
            this.StoreUrl = "";
            this.IsRegisted = false;
            this.IsExpired = false;
            this.ErrorMessage = "";

            var setting = EngineContext.Current.Resolve<ISettingService>();
            if (setting == null) return;
            string tmp = setting.GetSettingByKey<string>(PluginLog.SystemName3);
            // A null or blank setting becomes an empty string, so the Trim call below cannot fail.
            if (string.IsNullOrWhiteSpace(tmp)) tmp = "";

            this.ip = tmp.Trim();

            // Both reserved values return before any check is made, leaving IsRegisted false.
            if (ip.Equals("REMOVED"))
            {
                return;
            }
            else if (ip.Equals("FREE"))
            {
                return;
            }
            else
            {
                this.CheckRegistration();
            }
        }

        private string formatToHost(string storeUrl)
        {
            if (storeUrl == null) storeUrl = "";
            string x = storeUrl.Trim().ToLower();

            storeUrl = x;
            if (storeUrl.StartsWith(":"))
            {
                storeUrl = storeUrl.Substring(1);
            }
            storeUrl = storeUrl.Replace("//", "").Replace("/", "");
            if (storeUrl.EndsWith(":"))
            {
                storeUrl = storeUrl.Substring(0, storeUrl.Length - 1);
            }
            if (storeUrl.StartsWith("www."))
            {
                storeUrl = storeUrl.Substring(4, storeUrl.Length - 4);
            }
            if (string.IsNullOrEmpty(storeUrl)) {
                storeUrl = "";
            }
            // This is a side effect: a host of "localhost" marks the plugin registered whatever
            // the key is.
            if (storeUrl.Equals("localhost")) 
            {
                this.IsRegisted = true;
            }
            return storeUrl.Trim();
        }

        private void CheckRegistration()
        {
            string licenseName = "";
            string key = ip;

            if (!string.IsNullOrWhiteSpace(key))
            {
                // A dated key starts with "FN-", has at least 12 characters, and has a
                // two-character suffix at positions 10 and 11. Any other key is compared whole,
                // with an empty prefix.
                if (key.StartsWith("FN-") && key.Length >= 12)
                {
                    string suffix = key.Substring(10, 2);

                    if (suffix.Equals("VB") || suffix.Equals("MM"))
                    {
                        int day = 0;
                        int month = 0;
                        int year = 0;

                        if (!(int.TryParse(key.Substring(2, 2), out day) &&
                            int.TryParse(key.Substring(4, 2), out month) &&
                            int.TryParse(key.Substring(6, 4), out year)))
                        {
                            this.IsRegisted = false;
                            this.ErrorMessage = "Start date error, please contact the developer.";
                        }
                        else if (day == 0 || month == 0 || year == 0) 
                        {
                            this.IsRegisted = false;
                            this.ErrorMessage = "Start date error, please contact the developer.";
                        }
                        else
                        {
                            // The parsed fields are offset before the date is built. If the result
                            // is out of range, DateTime throws; the exception is caught and
                            // treated as a date error.
                            day -= 36;
                            month -= 32;
                            year -= 4136;
                            DateTime? time;
                            try
                            {
                                time = new DateTime(year, month, day);
                            }
                            catch
                            {
                                time = null;
                            }

                            if (!time.HasValue)
                            {
                                this.ErrorMessage = "Start date error, please contact the developer.";
                                this.IsRegisted = false;
                            }
                            else
                            {
                                DateTime x = time.Value;
                                // Expiry is measured from the start date plus one year and two
                                // days against PluginLog.NopCommerceReleaseDate, not against
                                // today, except for unlisted versions.
                                x = x.AddYears(1);
                                if (x.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                                {
                                    this.ErrorMessage = "Sorry, licences has expired, please re-register.";
                                    this.IsRegisted = false;
                                    this.IsExpired = true;
                                }
                                else
                                {
                                    // The "MM" suffix registers the plugin at once. It records the
                                    // first store's URL and skips host matching, but falls through
                                    // to host matching when that store has no URL.
                                    if (suffix.Equals("MM"))
                                    {
                                        this.IsRegisted = true;
                                        var store2 = EngineContext.Current.Resolve<IStoreService>().GetAllStores(true).FirstOrDefault();
                                        if (store2 != null && !string.IsNullOrWhiteSpace(store2.Url))
                                        {
                                            this.StoreUrl = store2.Url;
                                            return;
                                        }
                                    }

                                    // Only the part after the 12-character prefix is compared, and
                                    // the start date in yyyyMMdd form becomes the prefix of the
                                    // key used by EncryptDecrypt.
                                    key = key.Substring(12); licenseName = time.Value.ToString("yyyyMMdd");
                                }
                            }
                        }
                    }
                }
            }

            // Stores are checked in order and the loop stops at the first match, so StoreUrl holds
            // the last host that was checked.
            foreach (var store in EngineContext.Current.Resolve<IStoreService>().GetAllStores(true))
            {
                if (string.IsNullOrWhiteSpace(store.Url))
                    continue;

                StoreUrl = formatToHost(store.Url);

                if (IsValidSerial(StoreUrl.ToCharArray(), key, licenseName))
                {
                    this.IsRegisted = true;
                    break;
                }
            }

            if (!this.IsRegisted)
            {
                // If no store URL matched, the host of the current request is tried as a last
                // resort.
                var cur = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                StoreUrl = formatToHost(cur);

                if (IsValidSerial(StoreUrl.ToCharArray(), key, licenseName))
                {
                    this.IsRegisted = true;
                }
            }
        }

        /// <summary>
        /// XORs each character with the key character at the same position, or with 70 past the end
        /// of the key, and keeps only the last decimal digit. The output is a string of digits as
        /// long as the input; for example, 'a' (97) XOR 'b' (98) is 3, which gives "3".
        /// </summary>
        private string EncryptDecrypt(char[] str, char[] key)
        {
            var sb = new System.Text.StringBuilder();
            for (short k = 0; k < str.Length; k++)
            {
                int r;
                if (k < key.Length)
                    r = str[k] ^ key[k];
                else
                    r = str[k] ^ 70;
                string x = r.ToString();
                sb.Append(x.Last());
            }
            return sb.ToString();
        }

        private bool IsValidSerial(char[] str, string serial, string prefix)
        {
            // The serial matches if either key variant produces it; the comparison ignores case.
            if (this.EncryptDecrypt(str, (prefix + PluginLog.SystemName2).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (this.EncryptDecrypt(str, (prefix + PluginLog.SystemName2All).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
