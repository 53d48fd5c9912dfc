/*
 * Builds the admin configuration page for the articles plugin. It checks permission, refreshes
 * locale resources, and loads the settings for the store scope currently chosen in the admin
 * panel. It then maps them to a view model and fills several zero values with display defaults.
 * When a single store is selected, it also records which settings have a store-specific value.
 * Registration data from vsn is copied in, CheckTrialStatus is called, and the Configure view is
 * rendered with the model.
 */
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Security;
using MelveVo.Plugin.Misc.Articles.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Services.Seo;
using Nop.Web.Framework.Controllers;
using MelveVo.Plugin.Misc.Articles.Logger;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    /// <summary>
    /// Configuration of Articles.
    /// </summary>
    public partial class ArticlesSettingsController : BasePluginController
    {
        #region Methods

        public IActionResult Configure()
        {

            // The permission check runs first, so a user without the manage-article permission
            // gets the access-denied view and no locale update or settings load takes place.
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            // Locale resources are updated every time the page is opened, before anything else is
            // loaded, so the view's resource strings are refreshed on each visit.
            new InstallLocaleResources("", false).Update();

            // In nopCommerce, a scope of 0 means the settings shared by all stores, and a positive
            // value is the id of the store picked in the admin store selector.
            int storeScope = storeContext.ActiveStoreScopeConfiguration;
            // For a positive scope, nopCommerce's LoadSetting returns the store's own value where
            // one is stored and the shared value otherwise.
            ArticlesSettings articlesSettings = settingService
             .LoadSetting<ArticlesSettings>(storeScope);

            // The mapper extension copies the matching properties from the settings object into a
            // new model; the override flags are filled in afterwards.
            var model = articlesSettings.ToSettingsModel<ArticlesSettingsModel>();
            ////store configuration.
            model.ActiveStoreScopeConfiguration = storeScope;

            // Zero is treated as "not set", and the defaults below change only the model, not the
            // stored settings. The search page count falls back to PageSize, which is not
            // defaulted itself: with PageSize 10 and SearchPageArticlesPerPage 0 the form shows
            // 10, but if both are 0 it still shows 0.
            if (model.SearchPageArticlesPerPage == 0)
                model.SearchPageArticlesPerPage = model.PageSize;
            if (model.ArticleSearchTermMinimumLength == 0)
                model.ArticleSearchTermMinimumLength = 3;
            if (model.HomePageArticlesPerPage == 0)
                model.HomePageArticlesPerPage = 4;
            if (model.Newsline_PageSize == 0)
                model.Newsline_PageSize = 4;
            if (model.Newsline_CharsInSmallDescription == 0)
                model.Newsline_CharsInSmallDescription = 50;
            if (model.Newsline_ArticleThumbPictureSize == 0)
                model.Newsline_ArticleThumbPictureSize = 200;

            // The override flags are computed only for a specific store. SettingExists reports
            // whether a value is stored for that store id, which tells the view whether the field
            // is overridden for that store rather than inherited. With scope 0 every flag keeps
            // whatever value the model already holds.
            if (storeScope > 0)
            {
                ////displaying.
                model.Enabled_OverrideForStore = settingService.SettingExists<ArticlesSettings, bool>(articlesSettings, x => x.Enabled, storeScope);
                model.ArticleMenuEnabled_OverrideForStore = settingService.SettingExists<ArticlesSettings, bool>(articlesSettings, x => x.ArticleMenuEnabled, storeScope);
                model.ShowArticleOnHomePage_OverrideForStore = settingService.SettingExists<ArticlesSettings, bool>(articlesSettings, 
                    x => x.ShowArticleOnHomePage, storeScope);
                // From here on the type arguments are left out and are inferred from the settings
                // object and the property lambda; the check is the same as in the explicit calls
                // above.
                model.HomePageArticlesPerPage_OverrideForStore = settingService.SettingExists(articlesSettings, x => x.HomePageArticlesPerPage, storeScope);
                model.ArticleThumbPictureSize_OverrideForStore = settingService
                    .SettingExists(articlesSettings, x => x.ArticleThumbPictureSize, storeScope);
                model.CharsInSmallDescription_OverrideForStore = settingService
                    .SettingExists(articlesSettings, x => x.CharsInSmallDescription, storeScope);

                ////navigation.
                model.ShowArticleGroupArticleNumber_OverrideForStore = settingService
                    .SettingExists(articlesSettings, x => x.ShowArticleGroupArticleNumber, storeScope);
                model.ShowGroupArticleNumberIncludingSubgroups_OverrideForStore = settingService
                    .SettingExists(articlesSettings, x => x.ShowGroupArticleNumberIncludingSubgroups, storeScope);
                // Although listed under navigation, this flag is for ArticlePageProductsPerPage
                // and is checked against the store in the same way as the others.
                model.ArticlePageProductsPerPage_OverrideForStore =
                    settingService.SettingExists(articlesSettings, x => x.ArticlePageProductsPerPage, storeScope);

                ////sorting
                model.ProductPageArticlesPerPage_OverrideForStore =
                    settingService.SettingExists(articlesSettings, s => s.ProductPageArticlesPerPage, storeScope);
                model.AllowArticleSorting_OverrideForStore =
                   settingService.SettingExists(articlesSettings, x => x.AllowArticleSorting, storeScope);

                ////search.
                model.ArticleSearchTermMinimumLength_OverrideForStore = settingService.SettingExists(articlesSettings, x => x.ArticleSearchTermMinimumLength, storeScope);
                model.SearchInArticleBodyByDefault_OverrideForStore = settingService.SettingExists(articlesSettings, x => x.SearchInArticleBodyByDefault, storeScope);
                model.PageSize_OverrideForStore = settingService.SettingExists(articlesSettings, x => x.PageSize, storeScope);
                model.SearchPageArticlesPerPage_OverrideForStore = settingService.SettingExists(articlesSettings, x => x.SearchPageArticlesPerPage, storeScope);
                model.EnablePagerOfArticlesOnHomePage_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.EnablePagerOfArticlesOnHomePage, storeScope);

                ////meta Tags.
                model.OpenGraphMetaTags_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.OpenGraphMetaTags, storeScope);
               
                // Each Open Graph sub-setting (Facebook app id, Facebook admins, Vk app id) gets
                // its own flag, so each can be overridden per store separately from the general
                // OpenGraphMetaTags switch.
                model.OpenGraphMetaTags_Facebook_appId_OverrideForStore = settingService
                   .SettingExists(articlesSettings, s => s.OpenGraphMetaTags_Facebook_appId, storeScope);
                
                model.OpenGraphMetaTags_Facebook_admins_OverrideForStore = settingService
                   .SettingExists(articlesSettings, s => s.OpenGraphMetaTags_Facebook_admins, storeScope);
                
                model.OpenGraphMetaTags_Vk_appId_OverrideForStore = settingService
                   .SettingExists(articlesSettings, s => s.OpenGraphMetaTags_Vk_appId, storeScope);
                
                model.TwitterMetaTags_OverrideForStore = settingService
                   .SettingExists(articlesSettings, s => s.TwitterMetaTags, storeScope);

                ////view configuration
                model.BreadcrumbEnabled_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.BreadcrumbEnabled, storeScope);
                model.ShowArticlesInArticleGroupNavigation_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.ShowArticlesInArticleGroupNavigation, storeScope);

                ////news line configuration
                model.Newsline_Enable_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.Newsline_Enable, storeScope);
                // The widget zone is a separate stored setting, so a store can place the news line
                // in its own zone while still inheriting the other news line values.
                model.Newsline_WidgetZone_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.Newsline_WidgetZone, storeScope);
                model.Newsline_PageSize_OverrideForStore = settingService.SettingExists(articlesSettings, s => s.Newsline_PageSize, storeScope);
                model.Newsline_CharsInSmallDescription_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.Newsline_CharsInSmallDescription, storeScope);
                model.Newsline_ArticleThumbPictureSize_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.Newsline_ArticleThumbPictureSize, storeScope);

                ////other configurations.
                model.EachRootCategoryHasPersonalTree_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.EachRootCategoryHasPersonalTree, storeScope);
                model.UseRootGroupAsAHeader_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.UseRootGroupAsAHeader, storeScope);
                model.ShowHeaderRssUrl_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.ShowHeaderRssUrl, storeScope);
                model.NumberOfTags_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.NumberOfTags, storeScope);

                ////oher configurations.
                model.AllowNotRegisteredUsersToLeaveComments_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.AllowNotRegisteredUsersToLeaveComments, storeScope);
                model.NotifyAboutNewBlogComments_OverrideForStore = settingService
                    .SettingExists(articlesSettings, s => s.NotifyAboutNewBlogComments, storeScope);
            }
            // These two values come from vsn, not from the loaded settings, so they are the same
            // whatever store scope is selected.
            model.IsRegisted = vsn.IsRegisted;
            model.StoreUrl = vsn.StoreUrl;

            // CheckTrialStatus is called only after the model is fully built and just before the
            // view is returned.
            CheckTrialStatus();

            // GetViewFilePath turns the view name into the path that is passed to View together
            // with the model.
            return View(GetViewFilePath("Configure"), model);
        }
        
       #endregion Public
    }
}
