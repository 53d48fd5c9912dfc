/*
 * Decides whether the plugin is activated by checking an activation code from settings against the
 * store URLs and the current host. The constructor runs RefreshRegisterAsync, which resets the
 * public state, loads the code and, if it is set, calls CheckAsync. CheckAsync parses an optional
 * dated header, rejects codes whose date is too old, then compares the rest of the code with a
 * digit string that TestCodeHash and TestConv derive from each cleaned URL. Results are left in
 * IsRegisted, IsExpired, StoreUrl and ErrorMessage.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using static System.Net.Mime.MediaTypeNames;

namespace MelveVo.Plugin.Misc.CustomerRequests.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// Trimmed activation code from settings, read by CheckAsync.
        /// </summary>
        private string _hash;

        public string StoreUrl;
        public bool IsRegisted;           //true - активация верна
        public bool IsExpired;            //true - истек срок действия
        public string ErrorMessage = "";

        public static string CompanyMenuSystemName => "WelviNor";

        /// <summary>
        /// Blocks until the refresh finishes, so the state fields are filled as soon as the object
        /// exists.
        /// </summary>
        public TestDataPlugin()
        {
            //читаем код
            RefreshRegisterAsync().Wait();
        }
        public async Task RefreshRegisterAsync()
        {
            // Fields are reset first so a repeat call doesn't keep the result of an earlier check.
            StoreUrl = "";
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            if (settingService == null)
                return;

            var hash = await settingService.GetSettingByKeyAsync<string>(PluginLog.SystemName3);
            if (string.IsNullOrWhiteSpace(hash))
                hash = "";
            _hash = hash.Trim();

            // An unset code or the value ------ ends the check unregistered with no error message.
            if (_hash.Equals("") || _hash.Equals("------"))
            {
                return;
            }

            //проверяем
            await CheckAsync();

        }
        /// <summary>
        /// Быстрая очистка url страницы
        /// </summary>
        /// <param name="url">Любой url</param>
        /// <returns>Очищенный url</returns>
        private string GetClearUrl(string url)
        {
            url = (url ?? "").Trim().ToLower();
            if (url.StartsWith("/"))
                url = url.Substring(1);
            url = url.Replace("http://", "").Replace("https://", "");
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);
            if (url.StartsWith("www"))
                url = url.Substring(4, url.Length - 4);

            if (string.IsNullOrEmpty(url))
                url = "";

            return url.Trim();
        }
        /// <summary>
        /// Основная проверка
        /// </summary>
        private async Task CheckAsync()
        {
            var stores = await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync();

            string curUrl = "";
            string code = _hash;
            string hash = "";
            // Codes that don't start with ft or are shorter than 12 characters leave every field
            // at its reset value with no message.
            if (!string.IsNullOrWhiteSpace(code) && code.StartsWith("ft") && code.Length >= 12)
            {
                // Characters 10 and 11 select the mode; with any other pair the whole code is
                // compared and the date part of the key stays empty.
                var pyear = code.Substring(10, 2);
                if (pyear.Equals("fr") || pyear.Equals("hl"))
                {
                    int day = 0, mth = 0, year = 0;
                    // Characters 2-3, 4-5 and 6-9 are read as numbers and shifted by fixed offsets
                    // to form the date; a parse failure, a zero part or an impossible date ends
                    // the check unregistered.
                    if (!(int.TryParse(code.Substring(2, 2), out day) && int.TryParse(code.Substring(4, 2), out mth) && int.TryParse(code.Substring(6, 4), out year)))
                    {
                        IsRegisted = false;
                        ErrorMessage = "Ошибка проверки даты действия. (2)";
                        return;
                    }
                    if (day == 0 || mth == 0 || year == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = "Пустая дата действия.";
                        return;
                    }
                    day = day - 36;
                    mth = mth - 32;
                    year = year - 4136;
                    DateTime? dtActive = null;
                    try
                    {
                        dtActive = new DateTime(year, mth, day);
                    }
                    catch
                    {
                        dtActive = null;
                    }
                    if (!dtActive.HasValue )
                    {
                        ErrorMessage = "Ошибка поля даты 2";
                        IsRegisted = false;
                        return;
                    }
                    //доб. 1 год
                    DateTime dt1000 = dtActive.Value;
                    dt1000 = dt1000.AddYears(1);
                    //...и 2 дня для маневра часами
                    if (dt1000.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                    {
                        ErrorMessage = "Осталось меньше года с момента выпуска nopCommerce.";
                        IsRegisted = false;
                        IsExpired = true;
                        return;
                    }

                    if (pyear.Equals("hl")) //у нас в хосте localhost или Name 
                    {
                        // Registration is granted at once here; if the first store has a URL, its
                        // raw uncleaned value becomes StoreUrl and the check stops. Otherwise the
                        // store loop still runs, but the host fallback is skipped because
                        // IsRegisted is already true.
                        IsRegisted = true;
                        //берем первый из списка Stores
                      
                        var curStore = stores.FirstOrDefault();
                        if (curStore != null && !string.IsNullOrWhiteSpace(curStore.Url))
                        {
                            StoreUrl = curStore.Url;
                            return;
                        }
                    }
                    // The 12-character header is dropped, and the date in ddMMyy form becomes the
                    // start of the XOR key.
                    code = code.Substring(12);

                    //дата в строчку
                    hash = dtActive.Value.ToString("ddMMyy");
                }
                
                // StoreUrl ends as the matching cleaned URL, or else the last one tried, until the
                // host fallback overwrites it.
                foreach (var store in stores)
                {
                    if (!string.IsNullOrWhiteSpace(store.Url))
                    {
                        StoreUrl = GetClearUrl(store.Url);
                        if (TestCodeHash(StoreUrl.ToCharArray(), code, hash))
                        {
                            IsRegisted = true;
                            break;
                        }
                    }
                }
                if (!IsRegisted)
                {
                    var host = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                    StoreUrl = GetClearUrl(host);
                    if (TestCodeHash(StoreUrl.ToCharArray(), code, hash))
                    {
                        IsRegisted = true;
                    }
                }
            }
        }
        /// <summary>
        /// XOR
        /// </summary>
        private string TestConv(char[] charCurUrl, char[] codeHash)
        {
            // Each URL character is XORed with the key character at the same index, or with F once
            // the key runs out, and only the last decimal digit is kept, giving one digit per URL
            // character; e.g. a (97) XOR M (77) is 44, giving 4.
            StringBuilder res = new StringBuilder();
            for (short i = 0; i < charCurUrl.Length; i++)
            {
                string t;
                if (i < codeHash.Length)
                    t = (charCurUrl[i] ^ codeHash[i]).ToString();
                else
                    t = (charCurUrl[i] ^ 'F').ToString();

                res.Append(t.Last());
            }
            return res.ToString();
        }
        /// <summary>
        /// Проверка кода доступа
        /// </summary>
        private bool TestCodeHash(char[] curUrl, string codeHash, string hash)
        {
            // The code matches if it equals the digit string for either key: the date plus
            // MelveVo.CustomerRequests, or the date plus MelveVo.---.All.
            if (TestConv(curUrl, (hash + PluginLog.SystemName2).ToCharArray()).Equals(codeHash, StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (TestConv(curUrl, (hash + PluginLog.SystemName2All).ToCharArray()).Equals(codeHash, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }


    }
}
