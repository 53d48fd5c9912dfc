using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.Articles.Infrastructure.Cache
{
    /// <summary>
    /// Model cache event consumer (used for caching of presentation layer models)
    /// </summary>
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// Key for theme
        /// </summary>
        /// <remarks>
        /// {0} : view path
        /// {1} : theme
        /// </remarks>
        public const string THEMES_PATH = "MelveVo.Articles.Themes_Path-{0}-{1}";
        /// <summary>
        /// Key for article template model
        /// </summary>
        /// <remarks>
        /// {0} : ArticleTemplate Id
        /// </remarks>
        public const string ARTICLE_TEMPLATE_MODEL_KEY = "MelveVo.Articles.ArticleTemplate-{0}";
        /// <summary>
        /// Key for article pictures
        /// </summary>
        /// <remarks>
        /// {0} : Article Id
        /// {1} : display order
        /// </remarks>
        public const string ARTICLEREAD_PICTURE_BY_ID_KEY = "MelveVo.Articles.ArticleRead.Picture.id-{0}-{1}";
        /// <summary>
        /// Key for article tags
        /// </summary>
        /// <remarks>
        /// {0} : language id
        /// {1} : store id
        /// </remarks>
        public const string ARTICLE_TAGS_MODEL_KEY = "MelveVo.Articles.ArticleRead.tags-{0}-{1}";
        /// <summary>
        /// Key for main menu
        /// </summary>
        /// <remarks>
        /// {0} : Store Id
        /// {1} : language id
        /// </remarks>
        public const string ARTICLEREAD_MAIN_MENU = "MelveVo.Articles.ArticleRead.MainMenu-{0}-{1}";
        /// <summary>
        /// Key for all Article groups
        /// </summary>
        /// <remarks>
        /// {0} : Store Id
        /// {1} : language id
        /// {2} : show in top
        /// </remarks>
        public const string ARTICLEREAD_GROUP_ALL = "MelveVo.Articles.ArticleRead.AllArticleGroup-{0}-{1}-{2}";
        /// <summary>
        /// Key for breadcrumb navigation
        /// </summary>
        /// <remarks>
        /// {0} : current article group id
        /// {1} : current article id
        /// {2} : language id
        /// {3} : store Id
        /// {4} : customer id
        /// </remarks>
        public const string ARTICLEREAD_BREADCRUMB_MODEL_KEY = "MelveVo.Articles.ArticleRead.breadcrumb-{0}-{1}-{2}-{3}-{4}";

        public const string ARTICLE_TEMPLATE_PATTERN_KEY = "MelveVo.Articles.ArticleTemplate";


        public const string ARTICLEREAD_PATTERN_KEY = "MelveVo.Articles.ArticleRead.";
    }
}
