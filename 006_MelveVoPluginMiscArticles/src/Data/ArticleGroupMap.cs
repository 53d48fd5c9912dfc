/*
 * Maps the ArticleGroup entity to a table named after the class, keyed by Id, and caps the lengths
 * of its name and meta text columns.
 */
using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// ArticleGroup configuration
    /// </summary>
    public class ArticleGroupMap : NopEntityTypeConfiguration<ArticleGroup>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleGroup> builder)
        {
            builder.ToTable(nameof(ArticleGroup));
            builder.HasKey(vendor => vendor.Id);



            // Name is limited to 200 characters and the meta fields to 400, and widening them
            // needs a matching change to the column in the database.
            builder.Property(vendor => vendor.Name).HasMaxLength(200);
            builder.Property(vendor => vendor.MetaKeywords).HasMaxLength(400);
            builder.Property(vendor => vendor.MetaTitle).HasMaxLength(400);

            

            base.Configure(builder);
        }

        #endregion
    }
}
