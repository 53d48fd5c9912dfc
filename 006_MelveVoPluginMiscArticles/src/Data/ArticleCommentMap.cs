using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// ArticleComment configuration
    /// </summary>
    public class ArticleCommentMap : NopEntityTypeConfiguration<ArticleComment>
    {
        #region Methods

        /// <summary>
        /// Configures the entity
        /// </summary>
        /// <param name="builder">The builder to be used to configure the entity</param>
        public override void Configure(EntityTypeBuilder<ArticleComment> builder)
        {
            builder.ToTable(nameof(ArticleComment));
            builder.HasKey(articleComment => articleComment.Id);

            builder.HasOne(articleComment => articleComment.Article).WithMany(article=>article.ArticleCommentRecords).HasForeignKey(articleComment => articleComment.ArticleId).IsRequired();
            
            base.Configure(builder);
        }

        #endregion
    }
}
