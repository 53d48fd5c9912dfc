/*
 * AutoMapper profile for articles, article groups, templates and settings, with one map in each
 * direction per pair. The entity-to-model maps fill SeName by resolving IUrlRecordService from
 * EngineContext for each mapped object. They also leave model-only collections such as Locales,
 * Stores and PathView unset. The model-to-entity maps ignore flags, timestamps, the comment count
 * and the relation collections. When a model is mapped onto an existing entity, those members
 * therefore keep their stored values.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.Articles.Domain;
using MelveVo.Plugin.Misc.Articles.Models.Admin;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.Mapper;
using Nop.Services.Seo;

namespace MelveVo.Plugin.Misc.Articles.Infrastructure.Mapper
{
    /// <summary>
    /// Maps the articles, groups, templates and settings to their admin models and back
    /// </summary>
    public class ArticlesMapperConfiguration : Profile, IOrderedMapperProfile
    {
        public ArticlesMapperConfiguration()
        {
            // The comment count reaches the model as NumberOfComments. The reverse map ignores
            // CommentCount, so an edited model cannot change it.
            CreateMap<Article, ArticleModel>()
                .ForMember(dest => dest.SeName, mo => mo.MapFrom(src => EngineContext.Current.Resolve<IUrlRecordService>().GetSeName(src, 0, true, false)))
                .ForMember(dest => dest.Locales, mo => mo.Ignore())
                .ForMember(dest => dest.Comments, mo => mo.Ignore())
                .ForMember(dest => dest.Stores, mo => mo.Ignore())
                .ForMember(dest => dest.PathView, mo => mo.Ignore())
                .ForMember(dest => dest.NumberOfComments, mo => mo.MapFrom(src => src.CommentCount));
            // Deleted, LimitedToStores, SubjectToAcl and the UTC timestamps are excluded, as are
            // the mapping collections.
            CreateMap<ArticleModel, Article>()
                .ForMember(dest => dest.Deleted, mo => mo.Ignore())
                .ForMember(dest => dest.LimitedToStores, mo => mo.Ignore())
                .ForMember(dest => dest.SubjectToAcl, mo => mo.Ignore())
                .ForMember(dest => dest.CreatedOnUtc, mo => mo.Ignore())
                .ForMember(dest => dest.UpdatedOnUtc, mo => mo.Ignore())
                .ForMember(dest => dest.CommentCount, mo => mo.Ignore())
                .ForMember(dest => dest.ArticleProductRecords, mo => mo.Ignore())
                .ForMember(dest => dest.ArticleCategoryRecords, mo => mo.Ignore())
                .ForMember(dest => dest.ArticleManufacturerRecords, mo => mo.Ignore())
                .ForMember(dest => dest.ArticleToGroupRecords, mo => mo.Ignore())
                .ForMember(dest => dest.ArticleCommentRecords, mo => mo.Ignore());

            CreateMap<ArticleGroup, ArticleGroupModel>()
                .ForMember(dest => dest.SeName, mo => mo.MapFrom(src => EngineContext.Current.Resolve<IUrlRecordService>().GetSeName(src, 0, true, false)))
                .ForMember(dest => dest.Locales, mo => mo.Ignore())
                .ForMember(dest => dest.Breadcrumb, mo => mo.Ignore())
                .ForMember(dest => dest.PathView, mo => mo.Ignore());
            CreateMap<ArticleGroupModel, ArticleGroup>()
                .ForMember(dest => dest.Deleted, mo => mo.Ignore())
                .ForMember(dest => dest.LimitedToStores, mo => mo.Ignore())
                .ForMember(dest => dest.SubjectToAcl, mo => mo.Ignore())
                .ForMember(dest => dest.CreatedOnUtc, mo => mo.Ignore())
                .ForMember(dest => dest.UpdatedOnUtc, mo => mo.Ignore())
                .ForMember(dest => dest.ArticletoGroup, mo => mo.Ignore());

            // Template maps have no overrides and copy only members whose names match.
            CreateMap<ArticleTemplate, ArticleTemplateModel>();
            CreateMap<ArticleTemplateModel, ArticleTemplate>();

            // StoreUrl and IsRegisted are left at their defaults by this map.
            CreateMap<ArticlesSettings, ArticlesSettingsModel>()
                .ForMember(dest => dest.StoreUrl, mo => mo.Ignore())
                .ForMember(dest => dest.IsRegisted, mo => mo.Ignore());
            // The reverse settings map copies every matching member.
            CreateMap<ArticlesSettingsModel, ArticlesSettings>();
        }

        /// <summary>
        /// Position of this profile among ordered mapper profiles.
        /// </summary>
        public int Order => 0;
    }
}
