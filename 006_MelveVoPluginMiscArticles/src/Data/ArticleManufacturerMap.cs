/*
 * Maps the ArticleManufacturer entity, which links an Article to a ManufacturerId with a
 * DisplayOrder, to a table named after the class and keyed by Id, where each row must belong to
 * one Article whose ArticleManufacturerRecords collection it populates.
 */
using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// ArticleManufacturer configuration
    /// </summary>
    public class ArticleManufacturerMap : NopEntityTypeConfiguration<ArticleManufacturer>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleManufacturer> builder)
        {
            builder.ToTable(nameof(ArticleManufacturer));
            builder.HasKey(articleManufacturer => articleManufacturer.Id);
            // These Property calls add no settings, so the columns keep EF Core's default
            // conventions for their types.
            builder.Property(articleManufacturer => articleManufacturer.ArticleId);
            builder.Property(articleManufacturer => articleManufacturer.ManufacturerId);
            builder.Property(articleManufacturer=>articleManufacturer.DisplayOrder);


            builder.HasOne(articleManufacturer => articleManufacturer.Article).WithMany(article=>article.ArticleManufacturerRecords).HasForeignKey(articleManufacturer => articleManufacturer.ArticleId).IsRequired();
            // Runs the base class configuration after the mappings above.
            base.Configure(builder);
        }

        #endregion
    }
}
