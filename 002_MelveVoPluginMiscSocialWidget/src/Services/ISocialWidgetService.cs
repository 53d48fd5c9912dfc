/*
 * Contract for adding, reading, paging, updating and deleting SocialWidgetRec records, plus
 * listing widgets as strings and matching records by a zone string.
 */
using System.Collections.Generic;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using MelveVo.Plugin.Misc.SocialWidget.Domain;
using Nop.Services.Cms;

namespace MelveVo.Plugin.Misc.SocialWidget.Services
{
    public interface ISocialWidgetService
    {
        /// <summary>
        /// Defaults ask for page 0 sized just under int.MaxValue, which is one page as large as an
        /// int allows.
        /// </summary>
        IPagedList<SocialWidgetRec> GetAllSocialWidgetRecs(int pageIndex = 0, int pageSize = int.MaxValue - 1);

        void InsertSocialWidgetRec(SocialWidgetRec socialWidgetRec);

        SocialWidgetRec GetSocialWidgetRecById(int socialWidgetRecId);

        void UpdateSocialWidgetRec(SocialWidgetRec socialWidgetRec);

        void DeleteSocialWidgetRec(SocialWidgetRec socialWidgetRec);

        IList<string> GetAllWidgets();
        IList<SocialWidgetRec> GetSocialWidgetByWidgetName(string widgetZone);
    }
}
