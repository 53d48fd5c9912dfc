using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    ///Represents a article template mapping configuration
    /// </summary>
    public class ArticleTemplateMap : NopEntityTypeConfiguration<ArticleTemplate>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleTemplate> builder)
        {
            builder.ToTable(nameof(ArticleTemplate));
            builder.HasKey(articleTemplate => articleTemplate.Id);

            builder.Property(articleTemplate => articleTemplate.Name).IsRequired().HasMaxLength(400);
            builder.Property(articleTemplate => articleTemplate.ViewPath).IsRequired().HasMaxLength(400);
            
            base.Configure(builder);
        }

        #endregion
    }
}
