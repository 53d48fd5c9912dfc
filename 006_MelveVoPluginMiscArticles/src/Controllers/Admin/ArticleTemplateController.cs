/*
 * Admin controller for listing, adding, updating and deleting article templates. Every action
 * except Index first checks the AccessManageArticle permission. The GET ArticleTemplates action
 * renders the page, and the POST overload returns the grid rows as JSON, both built by the
 * template factory. The update, add and delete actions work through the template service and
 * answer with JSON. Debug logging runs through ZENDATRALog and depends on the showDebugInfo
 * setting, which is read once in the constructor.
 */
using MelveVo.Plugin.Misc.Articles.Areas.Admin.Factories;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using MelveVo.Plugin.Misc.Articles.Services;
using MelveVo.Plugin.Misc.Articles.Security;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using System;
using Nop.Web.Framework.Mvc.ModelBinding;
using MelveVo.Plugin.Misc.Articles.Logger;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    public class ArticleTemplateController : BaseAdminController
    {        
        private readonly IArticleTemplateFactory                                    _articleTemplateFactory;
        private readonly IArticleTemplateService                                    _articleTemplateService;
        private readonly IPermissionService                                         _permissionService;
        private readonly INotificationService                                       _notificationService;


        private readonly TestDataPlugin                                             zendatraTestDataPlugin;
        /// <summary>
        /// Starts as false but is overwritten in the constructor from the plugin settings, which a
        /// readonly field allows.
        /// </summary>
        private readonly Boolean                                                    ShowDebugInfo = false;
        /// <summary>
        /// Replaced in the constructor by an instance built with the debug flag.
        /// </summary>
        private readonly AllaVex                                                  ZENDATRA = null;


        #region Ctor

        public ArticleTemplateController(   IArticleTemplateFactory                 articleTemplateFactory
                                        ,   IArticleTemplateService                 articleTemplateService
                                        ,   IPermissionService                      permissionService
                                        ,   INotificationService                    notificationService
                                        ,   ArticlesSettings                        articlesSettings
                                        ,   TestDataPlugin                          vsn
                                        )
        {
            _articleTemplateFactory                 = articleTemplateFactory;
            _articleTemplateService                 = articleTemplateService;
            _permissionService                      = permissionService;
            _notificationService                    = notificationService;
            zendatraTestDataPlugin                       = vsn;
            
            // Must be assigned before the next line, because AllaVex receives the flag value at
            // construction.
            ShowDebugInfo                           = articlesSettings.showDebugInfo;

            ZENDATRA = new AllaVex(ShowDebugInfo);
        }

        /// <summary>
        /// ZENDATRA Log function
        /// </summary>
        /// <param name="message"></param>
        void ZENDATRALog(String message)
        {
            // The flag check means LogMessage is called only when debug info is enabled in the
            // settings.
            if (ShowDebugInfo) ZENDATRA.LogMessage(message);
        }

        /// <summary>
        /// ErrorNotification helper
        /// </summary>
        /// <param name="message"></param>
        /// <param name="encode"></param>
        void ErrorNotification(string message, bool encode = true)
        {
            // Forwards both arguments unchanged; encode defaults to true.
            _notificationService.ErrorNotification(message, encode);
        }

        /// <summary>
        /// SuccessNotification helper
        /// </summary>
        /// <param name="message"></param>
        /// <param name="encode"></param>
        void SuccessNotification(string message, bool encode = true)
        {
            _notificationService.SuccessNotification(message, encode);
        }

        /// <summary>
        /// Get view path
        /// </summary>
        /// <param name="viewname"></param>
        /// <returns>Returns view path</returns>
        private string ViewPath(string viewname)
        {
            // For example, "ArticleTemplates" becomes
            // ~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/ArticleTemplate/ArticleTemplates.cshtml.
            return "~/Plugins/MelveVo.Plugin.Misc.Articles/Areas/Admin/Views/ArticleTemplate/"
                            + viewname
                            + ".cshtml"
                            ;
        }

        #endregion
        #region Articles

        public IActionResult Index()
        {
            // Sends the controller's base URL to the list page; this redirect has no permission
            // check of its own, because the target action performs it.
            return RedirectToAction("ArticleTemplates");
        }

        public IActionResult ArticleTemplates()
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            //prepare model
            var model = _articleTemplateFactory.PrepareTemplatesModel(new TemplatesModel());
            // The model carries only the nested search model with its page size set; the rows
            // arrive later through the POST overload.
            return View(ViewPath("ArticleTemplates"), model);
        }
        
        [HttpPost]
        public IActionResult ArticleTemplates(ArticleTemplateSearchModel searchModel)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedDataTablesJson();
            //prepare model
            var model = _articleTemplateFactory.PrepareArticleTemplateListModel(searchModel);
            // Returns the paged list model as JSON for the grid.
            return Json(model);
        }
        
        [HttpPost]
        public IActionResult ArticleTemplateUpdate(ArticleTemplateModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            // When validation fails, nothing is loaded or saved, and the serialized model-state
            // errors go back as an error JSON.
            if (ModelState.IsValid)
            {
                var articletemplate     = _articleTemplateService.GetArticleTemplateById(model.Id);
                // An unknown Id throws rather than returning an error JSON.
                if(articletemplate==null)
                    throw new ArgumentException("ArticleTemplate not found");
                // Maps the posted values onto the loaded entity, which is then saved.
                articletemplate         = model.ToEntity(articletemplate);
                _articleTemplateService.UpdateArticleTemplate(articletemplate);
            }
            else
                return ErrorJson(ModelState.SerializeErrors());
            // An empty JSON result signals success to the caller.
            return new NullJsonResult();
        }
        [HttpPost]
        public IActionResult ArticleTemplateAdd(ArticleTemplateModel model)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            // Validation works the same way as in the update action: invalid input returns
            // serialized errors and inserts nothing.
            if (ModelState.IsValid)
            {
               // The new entity starts empty and receives the posted values through the mapper
               // before insertion.
               var articleTemplate = new ArticleTemplate();
               articleTemplate = model.ToEntity(articleTemplate);
               _articleTemplateService.InsertArticleTemplate(articleTemplate);
            }
            else
                return ErrorJson(ModelState.SerializeErrors());
            // Add answers with an explicit success flag, while update and delete return an empty
            // JSON result.
            return Json(new { success = true });
        }


        [HttpPost]
        public IActionResult ArticleTemplateDelete(int id)
        {
            //permission validation
            if (!_permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();
            // No model validation takes place here; only the existence of the template with this
            // id is checked, and a missing template throws.
            var articletemplate = _articleTemplateService.GetArticleTemplateById(id);
            if(articletemplate==null)
                throw new ArgumentException("ArticleTemplate not found");
            _articleTemplateService.DeleteArticleTemplate(articletemplate);
            return new NullJsonResult();
        }
        #endregion
    }
}
