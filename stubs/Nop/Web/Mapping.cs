// Host stand-in: model mapping (AutoMapper) and validation (FluentValidation) as the parts use them.
using AutoMapper;
using FluentValidation;
using Nop.Core;
using Nop.Core.Infrastructure.Mapper;
using Nop.Web.Framework.Models;

namespace Nop.Core.Infrastructure.Mapper
{
    /// <summary>A part's AutoMapper profile, applied in Order.</summary>
    public interface IOrderedMapperProfile
    {
        int Order { get; }
    }

    public static class AutoMapperConfiguration
    {
        public static IMapper Mapper { get; private set; }

        public static void Init(MapperConfiguration config) => Mapper = config.CreateMapper();
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper
{
    /// <summary>The host's own maps that parts use.</summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        /// <summary>
        /// Maps only Product to ProductModel, and only in that direction, in this stub, unlike
        /// nopCommerce's admin profile, which maps most admin entities and their models both ways.
        /// </summary>
        public AdminMapperConfiguration() => CreateMap<Nop.Core.Domain.Catalog.Product, Nop.Web.Areas.Admin.Models.Catalog.ProductModel>();

        public int Order => 0;
    }
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
    public static class MappingExtensions
    {
        public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(entity ?? throw new ArgumentNullException(nameof(entity)));

        public static TEntity ToEntity<TEntity>(this BaseNopEntityModel model) where TEntity : BaseEntity =>
            AutoMapperConfiguration.Mapper.Map<TEntity>(model ?? throw new ArgumentNullException(nameof(model)));

        public static TModel ToSettingsModel<TModel>(this Nop.Core.Configuration.ISettings settings) where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map<TModel>(settings ?? throw new ArgumentNullException(nameof(settings)));

        public static TSettings ToSettings<TSettings, TModel>(this TModel model, TSettings settings)
            where TSettings : class, Nop.Core.Configuration.ISettings, new() where TModel : ISettingsModel =>
            AutoMapperConfiguration.Mapper.Map(model ?? throw new ArgumentNullException(nameof(model)), settings);

        public static TEntity ToEntity<TEntity, TModel>(this TModel model, TEntity entity) where TEntity : BaseEntity where TModel : BaseNopEntityModel =>
            AutoMapperConfiguration.Mapper.Map(model ?? throw new ArgumentNullException(nameof(model)), entity ?? throw new ArgumentNullException(nameof(entity)));
    }
}

namespace Nop.Web.Framework.Validators
{
    public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
    {
        /// <summary>Limits the model's string properties to the lengths of the entity's columns; the stand-in's columns are unbounded.</summary>
        protected virtual void SetDatabaseValidationRules<TEntity>() where TEntity : BaseEntity { }
    }

    public static class ValidatorExtensions
    {
        public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage) =>
            rule.WithMessage(errorMessage.GetAwaiter().GetResult());
    }
}
