/*
 * Builds the shop's sitemap URLs, then appends one URL per published, non-deleted article whose
 * IncludeInSitemap flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Domain.Seo;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.Articles.Seo
{
    /// <summary>
    /// The shop's sitemap with the published articles marked for it, by their slugs
    /// </summary>
    public class ZENDATRASitemapGenerator : SitemapGenerator
    {
        private readonly Nop.Core.Data.IRepository<Article> _articleRepository;
        private readonly IUrlRecordService _urlRecordService;

        public ZENDATRASitemapGenerator(IWebHelper webHelper,
            Nop.Core.Data.IRepository<UrlRecord> urlRecordRepository,
            Nop.Core.Data.IRepository<Article> articleRepository,
            IUrlRecordService urlRecordService) : base(webHelper, urlRecordRepository)
        {
            _articleRepository = articleRepository;
            _urlRecordService = urlRecordService;
        }

        protected override IList<string> GetUrls()
        {
            var urls = base.GetUrls();
            // Articles are added after the base URLs, in Id order. Each URL is the store location
            // followed directly by the article's slug from IUrlRecordService. No separator is
            // added here.
            foreach (var article in _articleRepository.Table.Where(a => a.Published && !a.Deleted && a.IncludeInSitemap).OrderBy(a => a.Id).ToList())
                urls.Add(WebHelper.GetStoreLocation() + _urlRecordService.GetSeName(article));
            return urls;
        }
    }
}
