/*
 * Maps the ArticleCategory entity to its own table for Entity Framework Core, keyed by Id, and
 * ties each row to one Article through ArticleId, so an Article's ArticleCategoryRecords
 * collection is filled from this table.
 */
using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// ArticleCategory configuration
    /// </summary>
    public class ArticleCategoryMap : NopEntityTypeConfiguration<ArticleCategory>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleCategory> builder)
        {
            // The table name comes from the class name, so renaming the class changes the table
            // the mapping expects.
            builder.ToTable(nameof(ArticleCategory));
            builder.HasKey(articleCategory => articleCategory.Id);
            builder.Property(articleCategory => articleCategory.ArticleId);
            builder.Property(articleCategory => articleCategory.CategoryId);
            builder.Property(articleCategory=>articleCategory.DisplayOrder);


            // IsRequired makes ArticleId non-nullable, and EF Core by default cascades deletes on
            // required relationships.
            builder.HasOne(articleCategory => articleCategory.Article).WithMany(article=>article.ArticleCategoryRecords).HasForeignKey(articleCategory => articleCategory.ArticleId).IsRequired();
            
            base.Configure(builder);
        }

        #endregion
    }
}
