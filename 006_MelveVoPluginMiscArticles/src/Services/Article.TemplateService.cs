/*
 * Reads and writes article templates through their repository and publishes an entity event after
 * each insert, update and delete. Delete and update also remove cached entries whose keys start
 * with the article template pattern key, so later reads rebuild them; insert publishes its event
 * only.
 */
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Services.Events;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    public class ArticleTemplateService : IArticleTemplateService
    {
        #region Fields
        private readonly IRepository<ArticleTemplate> _articleTemplateRepository;
        private readonly IStaticCacheManager _cacheManager;
        private readonly IEventPublisher _eventPublisher;
        #endregion

        #region Ctor

        public ArticleTemplateService(IRepository<ArticleTemplate> articleTemplateRepository,
            IStaticCacheManager cacheManager,
            IEventPublisher eventPublisher)
        {
            _articleTemplateRepository = articleTemplateRepository;
            _cacheManager = cacheManager;
            _eventPublisher = eventPublisher;
        }

        #endregion

        #region Methods

        #region ArticleTemplate methods

        /// <summary>
        /// Throws ArgumentNullException for null; otherwise the event and the cache removal follow
        /// the repository delete, so they run only if the delete did not throw.
        /// </summary>
        public virtual void DeleteArticleTemplate(ArticleTemplate articleTemplate)
        {
            if (articleTemplate == null)
                throw new ArgumentNullException(nameof(articleTemplate));

            _articleTemplateRepository.Delete(articleTemplate);

            _eventPublisher.EntityDeleted(articleTemplate);
            _cacheManager.RemoveByPrefix(MelveVo.Plugin.Misc.Articles.Infrastructure.Cache.ModelCacheEventConsumer.ARTICLE_TEMPLATE_PATTERN_KEY);
        }

        /// <summary>
        /// An id of 0 returns null without a repository call; any other id goes to GetById as
        /// given.
        /// </summary>
        public virtual ArticleTemplate GetArticleTemplateById(int articleTemplateId)
        {
            if (articleTemplateId == 0)
                return null;

            return _articleTemplateRepository.GetById(articleTemplateId);
        }

        /// <summary>
        /// Reads the whole table into a list, sorted ascending by DisplayOrder.
        /// </summary>
        public virtual IList<ArticleTemplate> GetAllArticleTemplates()
        {
            return _articleTemplateRepository.Table.OrderBy(t => t.DisplayOrder).ToList();
        }

        public virtual void InsertArticleTemplate(ArticleTemplate articleTemplate)
        {

            if (articleTemplate == null)
                throw new ArgumentNullException(nameof(articleTemplate));

            _articleTemplateRepository.Insert(articleTemplate);
            _eventPublisher.EntityInserted(articleTemplate);

        }

        /// <summary>
        /// As with delete, the cached template entries are removed only after the update and its
        /// event complete without throwing.
        /// </summary>
        public virtual void UpdateArticleTemplate(ArticleTemplate articleTemplate)
        {
            if (articleTemplate == null)
                throw new ArgumentNullException(nameof(articleTemplate));

            _articleTemplateRepository.Update(articleTemplate);


            _eventPublisher.EntityUpdated(articleTemplate);
            _cacheManager.RemoveByPrefix(MelveVo.Plugin.Misc.Articles.Infrastructure.Cache.ModelCacheEventConsumer.ARTICLE_TEMPLATE_PATTERN_KEY);
        }

        #endregion       

        #endregion
    }
}
