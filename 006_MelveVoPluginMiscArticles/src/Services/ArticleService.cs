/*
 * Holds the cache key templates, injected dependencies and debug-logging switch for the article
 * service. The constructor stores the repositories for articles, groups, group links, products,
 * categories, manufacturers and comments, together with the caching, event, context, data,
 * setting, language, ACL and store-mapping services. It then loads ArticlesSettings for the
 * current store and copies its debug flag. That flag is handed to a new AllaVex instance and also
 * gates LogMessage, so debug output reaches AllaVex only when the setting was on when the service
 * was built.
 */
using System;
using System.Data;
using Nop.Services.Events;
using Nop.Core.Caching;
using Nop.Core.Domain.Common;
using Nop.Services.Configuration;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Services.Logging;
using MelveVo.Plugin.Misc.Articles.Data;
using Nop.Core.Data;
using DbType = System.Data.DbType;
using Nop.Data;
using MelveVo.Plugin.Misc.Articles.Logger;
using Nop.Services.Localization;
using Nop.Core;
using MelveVo.Plugin.Misc.Articles.Core;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    #region ArticleService 
    /// <summary>
    /// Article service
    /// </summary>
    public partial class ArticleService : IArticleService
    {
        #region Constants

        /// <summary>
        /// Key for caching
        /// </summary>
        private const string ArticlesPatternKey = "MelveVo.Articles.Article.";

        /// <summary>
        /// Key for caching
        /// </summary>
        /// <remarks>
        /// {0} : Article ID
        /// </remarks>
        private const string ArticleByIdKey = "MelveVo.Articles.Article.id-{0}";

        /// <summary>
        /// Key for caching
        /// </summary>
        /// <remarks>
        /// {0} : ArticleGroup ID
        /// </remarks>
        private const string ArticleGroupByIdKey = "MelveVo.Articles.ArticleGroup.id-{0}";

        /// <summary>
        /// Is a prefix of ArticleGroupByIdKey, so matching on it covers the group-by-id entries.
        /// ArticlesPatternKey does not match group keys, because there 'Article' is followed by '.'
        /// rather than 'Group'.
        /// </summary>
        private const string ArticleGroupsPatternKey = "MelveVo.Articles.ArticleGroup.";

        /// <summary>
        /// Takes two placeholders, so formatting it with 7 and 1 gives
        /// 'MelveVo.Articles.ArticleRead.AllArticlesByProductid.id-7-1'. Neither ArticlesPatternKey
        /// nor ArticleGroupsPatternKey is a prefix of an ArticleRead key, since 'Article' is
        /// followed here by 'R'.
        /// </summary>
        private const string ArticlesByProductIdKey = "MelveVo.Articles.ArticleRead.AllArticlesByProductid.id-{0}-{1}";

        /// <summary>
        /// Takes six placeholders. String.Format throws a FormatException if fewer than six
        /// arguments are passed.
        /// </summary>
        private const string ArticlesByArticleGroupIdKey = "MelveVo.Articles.ArticleRead.AllArticleByArticleGroupid.id-{0}-{1}-{2}-{3}-{4}-{5}";

        /// <summary>
        /// Takes five placeholders, so every argument that changes the homepage result must be
        /// supplied for entries to stay distinct.
        /// </summary>
        private const string ArticlesHomepageKey = "MelveVo.Articles.ArticleRead.Homepage-{0}-{1}-{2}-{3}-{4}";

        /// <summary>
        /// Uses the same six-placeholder layout as ArticlesByArticleGroupIdKey plus a 'Total'
        /// segment. A page list and its total can therefore be keyed from the same arguments
        /// without colliding.
        /// </summary>
        private const string ArticlesByArticleGroupIdTotalKey = "MelveVo.Articles.ArticleRead.AllArticleByArticleGroupid.Total-{0}-{1}-{2}-{3}-{4}-{5}";

        /// <summary>
        /// Mirrors ArticlesHomepageKey with a 'Total' segment, using the same five placeholders.
        /// </summary>
        private const string ArticlesHomepageTotalKey = "MelveVo.Articles.ArticleRead.Homepage.Total-{0}-{1}-{2}-{3}-{4}";

        /// <summary>
        /// Takes three placeholders.
        /// </summary>
        private const string ArticleGroupNavigationKey = "MelveVo.Articles.ArticleRead.GroupNavigation-{0}-{1}-{2}";

        #endregion

        #region Fields

        private readonly Nop.Core.Data.IRepository<Domain.Article> _articleRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleGroup> _articleGroupRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleToGroup> _articleToGroupRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleProduct> _articleProductRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleCategory> _articleCategoryRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleManufacturer> _articleManufacturerRepository;

        private readonly Nop.Core.Data.IRepository<Domain.ArticleComment> _articleCommentRepository;

        private readonly IEventPublisher _eventPublisher;

        private readonly ICacheManager _cacheManager;

        private readonly IStaticCacheManager _staticCacheManager;

        private readonly ILogger _logger;

        /// <summary>
        /// Holds the settings object loaded in the constructor for the store that was current at
        /// that moment.
        /// </summary>
        private readonly ArticlesSettings _articlesSettings;

        private readonly IWorkContext _workContext;

        private readonly IStoreContext _storeContext;

        private readonly IDataProvider _dataProvider;

        private readonly IDbContext _dbContext;

        private readonly ArticleObjectContext _articleObjectContext;

        private readonly ISettingService _settingService;

        private readonly ILanguageService _languageService;

        private readonly CommonSettings _commonSettings;

        private readonly IAclService2 _aclService;

        private readonly IStoreMappingService2 _storeMappingService;

        /// <summary>
        /// Copied from the settings once in the constructor and read by LogMessage.
        /// </summary>
        private bool _showDebugInfo;

        /// <summary>
        /// Created in the constructor with the debug flag.
        /// </summary>
        private readonly AllaVex _allaVex;
        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="articleRepository"></param>
        /// <param name="articleProductRepository"></param>
        /// <param name="articleToGroupRepository"></param>
        /// <param name="articleGroupRepository"></param>
        /// <param name="articleCommentRepository"></param>
        /// <param name="eventPublisher">Event published</param>
        /// <param name="cacheManager">Cache manager</param>
        /// <param name="staticCacheManager"></param>
        /// <param name="logger"></param>
        /// <param name="workContext">Work context</param>
        /// <param name="storeContext">Store context</param>
        /// <param name="dataProvider">Data provider</param>
        /// <param name="dbContext">Database Context</param>
        /// <param name="articleObjectContext">Object context</param>
        /// <param name="settingService">Setting service</param>
        /// <param name="languageService">Language service</param>
        /// <param name="commonSettings"></param>
        /// <param name="aclservice"></param>
        /// <param name="storeMappingservice"></param>
        /// <param name="articleCategoryRepository"></param>
        /// <param name="articleManufacturerRepository"></param>
        public ArticleService(
            Nop.Core.Data.IRepository<Domain.Article> articleRepository,
            Nop.Core.Data.IRepository<Domain.ArticleProduct> articleProductRepository,
            Nop.Core.Data.IRepository<Domain.ArticleToGroup> articleToGroupRepository,
            Nop.Core.Data.IRepository<Domain.ArticleGroup> articleGroupRepository,
            Nop.Core.Data.IRepository<Domain.ArticleComment> articleCommentRepository,
            Nop.Core.Data.IRepository<Domain.ArticleCategory> articleCategoryRepository,
            Nop.Core.Data.IRepository<Domain.ArticleManufacturer> articleManufacturerRepository,
            IEventPublisher eventPublisher,
            ICacheManager cacheManager,
            IStaticCacheManager staticCacheManager,
            ILogger logger,
            IWorkContext workContext,
            IStoreContext storeContext,
            IDataProvider dataProvider,
            IDbContext dbContext,
            ArticleObjectContext articleObjectContext,
            ISettingService settingService,
            ILanguageService languageService,
            CommonSettings commonSettings,
            IAclService2 aclservice,
            IStoreMappingService2 storeMappingservice)
        {
            // The fields are assigned before the settings load below, which reads _settingService
            // and _storeContext through these fields.
            this._articleRepository = articleRepository;
            this._articleToGroupRepository = articleToGroupRepository;
            this._articleProductRepository = articleProductRepository;
            this._articleGroupRepository = articleGroupRepository;
            this._articleCommentRepository = articleCommentRepository;
            this._articleCategoryRepository = articleCategoryRepository;
            this._articleManufacturerRepository = articleManufacturerRepository;
            this._eventPublisher = eventPublisher;
            this._cacheManager = cacheManager;
            this._staticCacheManager = staticCacheManager;
            this._logger = logger;
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._dataProvider = dataProvider;
            this._dbContext = dbContext;
            this._articleObjectContext = articleObjectContext;
            this._settingService = settingService;
            this._languageService = languageService;
            this._commonSettings = commonSettings;
            this._aclService = aclservice;
            this._storeMappingService = storeMappingservice;
            // Requires the current store to be resolvable at construction. With a current store id
            // of 3, the store-3 values are loaded and this instance keeps them for its lifetime.
            this._articlesSettings = _settingService.LoadSetting<ArticlesSettings>(_storeContext.CurrentStore.Id);
            // Must be set before the next line, which passes the flag to AllaVex.
            this._showDebugInfo = _articlesSettings.showDebugInfo;
            this._allaVex = new AllaVex(_showDebugInfo);
        }
        /// <summary>
        /// Log the message, if debug info is on
        /// </summary>
        /// <param name="message"></param>
        private void LogMessage(string message) {
            // The service checks its own copy of the flag, so when debug info is off, no call
            // reaches AllaVex at all.
            if (_showDebugInfo) {
                _allaVex.LogMessage(message);
            }
        }
        #endregion
    }
    #endregion
}
