/*
 * Admin actions that let a user with the manage-article permission empty or download the plugin's
 * log file. Each action checks that permission first and shows the access-denied view if it is
 * missing. Clearing always redirects back to Configure.
 */
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Security;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Security;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.IO;

namespace MelveVo.Plugin.Misc.Articles.Controllers.Admin
{
    public partial class ArticlesSettingsController : BasePluginController
    {
        public IActionResult ClearLogFile()
        {
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            loginfo.ClearLogFile();
            return RedirectToAction("Configure");
        }

        public IActionResult GetLogFile()
        {
            if (!permissionService.Authorize(ArticlePermissionProvider.AccessManageArticle))
                return AccessDeniedView();

            var filePath = loginfo.GetLogFilePath();
            if (System.IO.File.Exists(filePath))
            {
                // The whole file is read into memory and sent under its own file name with an HTML
                // content type.
                byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);
                return File(fileBytes, MimeTypes.TextHtml, Path.GetFileName(filePath));
            }

            // A missing log file is not treated as an error; the user just returns to Configure.
            return RedirectToAction("Configure");
        }
    }
}
