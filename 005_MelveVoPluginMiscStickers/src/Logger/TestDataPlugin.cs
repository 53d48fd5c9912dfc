/*
 * Works out whether the plugin counts as registered by checking a stored serial setting against
 * codes derived from store URLs. The constructor calls RefreshRegister, which resets the public
 * flags and reads the serial. If the serial equals either of two fixed values, the flags keep
 * their reset values; otherwise DeleteGarbage parses an optional dated header and compares the
 * rest with codes built from each store URL, then from the current host. The outcome is left in
 * IsRegisted, IsExpired, IsPelmeNix, StoreUrl and ErrorMessage.
 */
namespace MelveVo.Plugin.Misc.Stickers.Logger
{
    using Nop.Core.Infrastructure;
    using Nop.Services.Configuration;
    using System;
    using System.Linq;
    using System.Text;

    public class TestDataPlugin
    {
        /// <summary>
        /// Trimmed setting value that DeleteGarbage takes as its input.
        /// </summary>
        private string serial;
        public string ErrorMessage = "";
        public bool IsPelmeNix;
        public bool IsExpired;
        public bool IsRegisted;
        public string StoreUrl;

        public TestDataPlugin()
        {
            this.RefreshRegister();
        }

        public void RefreshRegister()
        {
            // StoreUrl is reset to a fixed literal before each check, so it keeps that value
            // whenever no URL is assigned later.
            this.StoreUrl = string.Format("%71%101%120%116%120%51%95%109%111%100%117%108%101", 0x4e16);
            this.IsRegisted = false;
            this.IsExpired = false;
            this.IsPelmeNix = false;
            this.ErrorMessage = "";
            // Without a resolvable setting service the flags stay at their reset values.
            ISettingService service = EngineContext.Current.Resolve<ISettingService>();
            if (service == null)
            {
                return;
            }
            // Read for store id 0; a blank or whitespace value becomes an empty string.
            string setting = service.GetSettingByKey<string>(PluginLog.SystemName3, "", 0, false);
            if (string.IsNullOrWhiteSpace(setting))
            {
                setting = "";
            }
            this.serial = setting.Trim();
            if (this.serial.Equals(string.Format("%120%116%120%51%95%109%111%100%117%108%101", 0xe789)) || this.serial.Equals(string.Format("%110%111%112%67%111%109%109%101%114%99%101", 0xef0a)))
            {
                return;
            }
            this.DeleteGarbage();
        }

        /// <summary>
        /// Brings a URL into the form the code is derived from: null becomes a fixed literal, the
        /// text is trimmed and lower-cased, a fixed leading and a fixed trailing string are
        /// dropped, two fixed substrings are removed everywhere, and a fixed start is cut. As a
        /// side effect, a URL that ends in one fixed suffix marks the plugin registered and sets
        /// IsPelmeNix.
        /// </summary>
        private string CheckUrl(string storeUrl)
        {
            if (storeUrl == null)
            {
                storeUrl = string.Format("%120%116%120%51%95%109%111%100%117%108%101", 0xf624);
            }
            storeUrl = storeUrl.Trim().ToLower();
            if (storeUrl.StartsWith(string.Format("%47", 0x118)))
            {
                storeUrl = storeUrl.Substring(1);
            }
            storeUrl = storeUrl.Replace(string.Format("%104%116%116%112%58%47", 0xf80f), "").Replace(string.Format("%104%116%116%112%115%58%47", 0xe7a9), "");
            if (storeUrl.EndsWith(string.Format("%47", 0x2c0)))
            {
                storeUrl = storeUrl.Substring(0, storeUrl.Length - 1);
            }
            // The suffix test runs before the start is cut, so the flags are set whatever the
            // later steps do to the text.
            if (storeUrl.EndsWith(string.Format("%46%97%114%115%116%46%117%97", 0xeb63)))
            {
                this.IsRegisted = true;
                this.IsPelmeNix = true;
            }
            if (storeUrl.StartsWith(string.Format("%119%119%119%46", 0xf294)))
            {
                // Four characters are removed from the start whenever the fixed prefix matches.
                storeUrl = storeUrl.Substring(4, storeUrl.Length - 4);
            }
            // An empty result falls back to the same literal used for null input.
            if (string.IsNullOrEmpty(storeUrl))
            {
                storeUrl = string.Format("%120%116%120%51%95%109%111%100%117%108%101", 0xedcc);
            }
            return storeUrl.Trim();
        }

        /// <summary>
        /// Splits the serial into an optional dated header and the code to compare, then tries the
        /// store URLs. A header is read only when the serial starts with a fixed text and has at
        /// least 12 characters; characters 10 and 11 pick one of two modes. On any header failure,
        /// input stays the whole serial and prefix stays empty, and the URL checks below still run.
        /// </summary>
        private void DeleteGarbage()
        {
            string input = this.serial;
            string prefix = "";
            if ((!string.IsNullOrWhiteSpace(input) && input.StartsWith(string.Format("%65%51%55", 0xcc8d))) && (input.Length >= 12))
            {
                DateTime time;
                string str2 = input.Substring(10, 2);
                if (str2.Equals(string.Format("%54%57", 0xf867)) || str2.Equals(string.Format("%57%55", 0xfc26)))
                {
                    int num;
                    int num2;
                    int num3;
                    // Characters 2-3, 4-5 and 6-9 must each parse as integers, or an error is
                    // recorded.
                    if (!int.TryParse(input.Substring(2, 2), out num) || !int.TryParse(input.Substring(4, 2), out num2) || !int.TryParse(input.Substring(6, 4), out num3))
                    {
                        this.IsRegisted = false;
                        this.ErrorMessage = string.Format("%69%114%114%111%114%32%109%101%115%115%97%103%101%115%32%111%102%32%82%101%103%32%79%98%106%101%99%116", 0x9cde);
                    }
                    else if (((num == 0) || (num2 == 0)) || (num3 == 0))
                    {
                        // A raw zero in any field is refused here; values that become invalid
                        // after the subtraction are caught by the DateTime constructor below.
                        this.IsRegisted = false;
                        this.ErrorMessage = string.Format("%69%114%114%111%114%32%82%101%103%32%79%98%106%101%99%116%32%68%97%116%97", 0xf6ce);
                    }
                    else
                    {
                        // The fields become day, month and year after subtracting 36, 32 and 4136;
                        // for example, 40, 33 and 6150 give day 4, month 1 and year 2014.
                        num -= 0x24;
                        num2 -= 0x20;
                        num3 -= 0x1028;
                        DateTime? nullable = null;
                        try
                        {
                            // DateTime throws for impossible dates such as month 13, and the catch
                            // turns that into null, which is handled next.
                            nullable = new DateTime?(new DateTime(num3, num2, num));
                        }
                        catch
                        {
                            nullable = null;
                        }
                        if (!nullable.HasValue)
                        {
                            this.ErrorMessage = string.Format("%69%114%114%111%114%32%82%101%103%32%79%98%106%101%99%116%32%68%97%116%97%32%69%120%99%101%112%116%105%111%110", 0xc06f);
                            this.IsRegisted = false;
                        }
                        else
                        {
                            // The date plus one year, plus two more days, must not fall before
                            // PluginLog.NopCommerceReleaseDate; otherwise the serial counts as
                            // expired and the URL checks that follow cannot register it.
                            time = nullable.Value.AddYears(1);
                            if (time.AddDays(2.0) < PluginLog.NopCommerceReleaseDate)
                            {
                                this.ErrorMessage = string.Format("%82%101%103%32%79%98%106%101%99%116%32%118%97%108%117%101%32%110%111%116%32%112%101%114%109%105%116%116%101%100", 0xe703);
                                this.IsRegisted = false;
                                this.IsExpired = true;
                            }
                            else
                            {
                                // In the second mode the serial is accepted outright and StoreUrl
                                // is taken as-is from the first store; if that store has no URL,
                                // matching continues as in the first mode with IsRegisted already
                                // true.
                                if (str2.Equals(string.Format("%57%55", 0xfc26)))
                                {
                                    this.IsRegisted = true;
                                    Nop.Core.Domain.Stores.Store local1 = Enumerable.FirstOrDefault<Nop.Core.Domain.Stores.Store>(EngineContext.Current.Resolve<Nop.Services.Stores.IStoreService>().GetAllStores(true));
                                    if ((local1 != null) && !string.IsNullOrWhiteSpace(local1.Url))
                                    {
                                        this.StoreUrl = local1.Url;
                                        return;
                                    }
                                }
                                // The 12-character header is dropped, and the parsed date,
                                // formatted with a fixed pattern, becomes the key prefix.
                                input = input.Substring(12);
                                time = nullable.Value;
                                prefix = time.ToString(string.Format("%100%100%100%100%120%120%120%120%120%120%120%120%100%100%100%100", 0x88e3));
                            }
                        }
                    }
                }
            }
            // Each store with a URL is normalised and tested in turn, so StoreUrl ends up as the
            // first match or the last URL tried.
            foreach (Nop.Core.Domain.Stores.Store local2 in EngineContext.Current.Resolve<Nop.Services.Stores.IStoreService>().GetAllStores(true))
            {
                if (!string.IsNullOrWhiteSpace(local2.Url))
                {
                    this.StoreUrl = this.CheckUrl(local2.Url);
                    if (this.IsRegistered(this.StoreUrl.ToCharArray(), input, prefix))
                    {
                        this.IsRegisted = true;
                        break;
                    }
                }
            }
            // If no store matched, the current store host is tried last.
            if (!this.IsRegisted)
            {
                this.StoreUrl = this.CheckUrl(EngineContext.Current.Resolve<Nop.Core.IWebHelper>().GetStoreHost(false));
                if (this.IsRegistered(this.StoreUrl.ToCharArray(), input, prefix))
                {
                    this.IsRegisted = true;
                }
            }
        }

        /// <summary>
        /// Builds one digit per character of str: the character is XORed with the key character at
        /// the same index, or with 'F' past the end of the key, and only the last decimal digit is
        /// kept. For example, 'a' (97) XOR 'F' (70) is 39, which gives '9'. The output is always as
        /// long as str.
        /// </summary>
        private string Md5(char[] str, char[] key)
        {
            StringBuilder builder = new StringBuilder();
            for (short i = 0; i < str.Length; i += 1)
            {
                int num2 = (i < key.Length) ? (str[i] ^ key[i]) : (str[i] ^ 'F');
                builder.Append(num2.ToString().Last<char>());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Compares the serial, ignoring case, with the digit strings built from str under two
        /// keys, each the prefix followed by one of two PluginLog names; a match with either key
        /// counts.
        /// </summary>
        private bool IsRegistered(char[] str, string serial, string prefix)
        {
            return (this.Md5(str, (prefix + PluginLog.SystemName2).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase) || this.Md5(str, (prefix + PluginLog.SystemName2All).ToCharArray()).Equals(serial, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
