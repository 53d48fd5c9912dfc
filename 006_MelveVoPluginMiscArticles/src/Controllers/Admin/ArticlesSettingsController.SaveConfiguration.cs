/*
 * Handles the admin POST that saves the articles plugin settings for the store scope currently
 * chosen in the admin panel. After a permission check, a valid model is mapped onto the settings
 * loaded for that scope. Out-of-range numbers are then replaced with fixed defaults before each
 * property is written, either globally or per store. The settings cache and the cached article
 * entries are cleared only after every write, so later reads see the new values. An invalid model
 * skips all writes and shows each validation error instead.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Vendors;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Services.Common;
using Microsoft.AspNetCore.Hosting;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;
using Microsoft.AspNetCore.Http;

using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Security;
using Microsoft.AspNetCore.StaticFiles;
using Nop.Web.Framework.Controllers;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Logger;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    public partial class ArticlesSettingsController : BasePluginController
    {
        #region Configuration

        [HttpPost]
        public IActionResult Configure(ArticlesSettingsModel model)
        {
            // The permission is checked before the model state, so a user without it gets the
            // access-denied view and nothing is loaded or saved, whatever the posted values are.
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            // Only a valid model reaches the settings store; an invalid one falls through to the
            // loop that reports each error.
            if (ModelState.IsValid)
            {
                //load settings for a chosen store scope
                var storeScope = storeContext.ActiveStoreScopeConfiguration;
                // Loading for the active scope first gives the mapping below an existing settings
                // instance to write the posted values into.
                var articlesSettings = settingService.LoadSetting<ArticlesSettings>(storeScope);
                articlesSettings = model.ToSettings(articlesSettings);

                // Each of these counts and sizes must be positive, so zero or a negative value is
                // replaced before saving. For example, a posted page size of 0 or -5 becomes 10,
                // while 7 is kept.
                if (articlesSettings.PageSize <= 0)
                {
                    articlesSettings.PageSize = 10;
                }
                if (articlesSettings.ArticleThumbPictureSize <= 0)
                {
                    articlesSettings.ArticleThumbPictureSize = 187;
                }

                if (articlesSettings.CharsInSmallDescription <= 0)
                {
                    articlesSettings.CharsInSmallDescription = 240;
                }
                if (articlesSettings.ArticlePageProductsPerPage <= 0)
                {
                    articlesSettings.ArticlePageProductsPerPage = 4;
                }
                if (articlesSettings.ProductPageArticlesPerPage <= 0)
                {
                    articlesSettings.ProductPageArticlesPerPage = 4;
                }
                if (articlesSettings.SearchPageArticlesPerPage <= 0)
                {
                    articlesSettings.SearchPageArticlesPerPage = 10;
                }
                if (articlesSettings.ArticleSearchTermMinimumLength <= 0)
                {
                    articlesSettings.ArticleSearchTermMinimumLength = 3;
                }
                if (articlesSettings.HomePageArticlesPerPage <= 0)
                {
                    articlesSettings.HomePageArticlesPerPage = 4;
                }

                // The newsline page size follows the same positive rule, with 4 as its default.
                if (articlesSettings.Newsline_PageSize <= 0)
                {
                    articlesSettings.Newsline_PageSize = 4;
                }
                // Unlike the fields above, this check uses a strict less-than, so 0 is stored as
                // posted and only a negative value such as -1 becomes 50.
                if (articlesSettings.Newsline_CharsInSmallDescription < 0)
                {
                    articlesSettings.Newsline_CharsInSmallDescription = 50;
                }
                // The same rule applies here: 0 is kept, and any negative size becomes 60.
                if (articlesSettings.Newsline_ArticleThumbPictureSize < 0)
                {
                    articlesSettings.Newsline_ArticleThumbPictureSize = 60;
                }

                // Store id 0 writes this value as the shared setting for all stores, ignoring the
                // chosen scope. The trailing false skips clearing the cache on this call, because
                // the cache is cleared once after all writes.
                settingService.SaveSetting(articlesSettings,
                    x => x.showDebugInfo, 0, false);

                // This value is also written only at store id 0, so it is the same in every store
                // scope.
                settingService.SaveSetting(articlesSettings,
                    x => x.SerialNumber, 0, false);

                // In nopCommerce, this call stores the value for the scope when the matching
                // override flag is set or the scope is 0 (all stores). Otherwise it removes the
                // store-specific value, so that store falls back to the shared one. Every call
                // passes false so the cache is left alone until the end.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ArticleMenuEnabled, model.ArticleMenuEnabled_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ShowArticleOnHomePage, model.ShowArticleOnHomePage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.HomePageArticlesPerPage, model.HomePageArticlesPerPage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.SearchPageArticlesPerPage, model.SearchPageArticlesPerPage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ArticleThumbPictureSize, model.ArticleThumbPictureSize_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.CharsInSmallDescription, model.CharsInSmallDescription_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ShowArticleGroupArticleNumber, model.ShowArticleGroupArticleNumber_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ShowGroupArticleNumberIncludingSubgroups, model.ShowGroupArticleNumberIncludingSubgroups_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ArticlePageProductsPerPage, model.ArticlePageProductsPerPage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ProductPageArticlesPerPage, model.ProductPageArticlesPerPage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.AllowArticleSorting, model.AllowArticleSorting_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ArticleSearchTermMinimumLength, model.ArticleSearchTermMinimumLength_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.SearchInArticleBodyByDefault, model.SearchInArticleBodyByDefault_OverrideForStore, storeScope, false);
                // The page size saved here is the clamped value from above, so a stored page size
                // is never below 1.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.PageSize, model.PageSize_OverrideForStore, storeScope, false);

                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.EnablePagerOfArticlesOnHomePage, model.EnablePagerOfArticlesOnHomePage_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.OpenGraphMetaTags, model.OpenGraphMetaTags_OverrideForStore, storeScope, false);
                // These three social identifiers are saved exactly as posted, with no range check,
                // only under the same per-store override rule.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.OpenGraphMetaTags_Facebook_appId, model.OpenGraphMetaTags_Facebook_appId_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.OpenGraphMetaTags_Facebook_admins, model.OpenGraphMetaTags_Facebook_admins_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.OpenGraphMetaTags_Vk_appId, model.OpenGraphMetaTags_Vk_appId_OverrideForStore, storeScope, false);

                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.TwitterMetaTags, model.TwitterMetaTags_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.BreadcrumbEnabled, model.BreadcrumbEnabled_OverrideForStore, storeScope, false);

                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ShowArticlesInArticleGroupNavigation, model.ShowArticlesInArticleGroupNavigation_OverrideForStore, storeScope, false);

                // Only the newsline page size, description length and thumbnail size were clamped
                // above; the enable flag and widget zone are saved as posted.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Newsline_Enable, model.Newsline_Enable_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Newsline_WidgetZone, model.Newsline_WidgetZone_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Newsline_PageSize, model.Newsline_PageSize_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Newsline_CharsInSmallDescription, model.Newsline_CharsInSmallDescription_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.Newsline_ArticleThumbPictureSize, model.Newsline_ArticleThumbPictureSize_OverrideForStore, storeScope, false);

                // This call saves the per-root-category tree flag under the same override rule as
                // the calls above.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.EachRootCategoryHasPersonalTree, model.EachRootCategoryHasPersonalTree_OverrideForStore, storeScope, false);

                // These remaining header, tag and comment options are saved as posted with no
                // range check.
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.ShowHeaderRssUrl, model.ShowHeaderRssUrl_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.NumberOfTags, model.NumberOfTags_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.AllowNotRegisteredUsersToLeaveComments, model.AllowNotRegisteredUsersToLeaveComments_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.NotifyAboutNewBlogComments, model.NotifyAboutNewBlogComments_OverrideForStore, storeScope, false);
                settingService.SaveSettingOverridablePerStore(articlesSettings, x => x.UseRootGroupAsAHeader, model.UseRootGroupAsAHeader_OverrideForStore, storeScope, false);

                //now clear settings cache
                settingService.ClearCache();

                //clear article groups cache
                EngineContext.Current.Resolve<IStaticCacheManager>().RemoveByPrefix(Infrastructure.Cache.ModelCacheEventConsumer.ARTICLEREAD_PATTERN_KEY);

                // This call comes after both cache clears, so it runs with the new settings
                // already written and no stale cached entries left.
                vsn.RefreshRegister();
            }
            else
            {
                // Every error on every model entry is shown separately, so a form with several bad
                // fields lists all of them in one response.
                foreach (var modelState in ModelState.Values)
                {
                    foreach (var error in modelState.Errors)
                    {
                        ShowErrorMessage(error.ErrorMessage);
                    }
                }
            }

            // The message text comes from the localization resources under this key, so changing
            // the wording means editing the resource rather than this code.
            ShowSuccessMessage(localizationService.GetResource("Plugins.Misc.Articles.Settings.SettingsUpdateSuccesfully"));

            // The response is produced by the parameterless Configure overload of this controller,
            // so this POST renders the same view as opening the settings page.
            return Configure();
        }

        #endregion

    }
}
