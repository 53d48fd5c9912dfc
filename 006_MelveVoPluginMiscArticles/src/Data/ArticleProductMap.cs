/*
 * Tells Entity Framework Core how ArticleProduct rows are stored: a table named after the entity,
 * keyed by Id, with required ArticleId, ProductId and DisplayOrder columns, and a required link
 * from each row to one Article, which lists its rows in ArticleProductRecords.
 */
using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    ///Represents a article product mapping configuration
    /// </summary>
    public class ArticleProductMap : NopEntityTypeConfiguration<ArticleProduct>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleProduct> builder)
        {
            // The table name comes from nameof, so renaming the class also renames the table.
            builder.ToTable(nameof(ArticleProduct));
            builder.HasKey(articleProduct => articleProduct.Id);

            builder.Property(articleProduct => articleProduct.ArticleId).IsRequired();
            builder.Property(articleProduct => articleProduct.ProductId).IsRequired();
            builder.Property(articleProduct => articleProduct.DisplayOrder).IsRequired();

            // Only ArticleId gets a relationship here; ProductId stays a plain required column
            // with no navigation configured.
            builder.HasOne(articleProduct => articleProduct.Article)
                   .WithMany(article => article.ArticleProductRecords)
                   .HasForeignKey(articletoGroup => articletoGroup.ArticleId)
                   .IsRequired();

            base.Configure(builder);
        }

        #endregion
    }
}
