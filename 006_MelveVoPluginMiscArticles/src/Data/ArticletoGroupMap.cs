/*
 * Maps ArticleToGroup as a join table between articles and groups: each row, keyed by Id, points
 * to one ArticleGroup through GroupId and one Article through ArticleId.
 */
using Microsoft.EntityFrameworkCore;
using MelveVo.Plugin.Misc.Articles.Domain;
using Nop.Data.Mapping;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// Represents a Article to group mapping configuration
    /// </summary>
    public class ArticletoGroupMap : NopEntityTypeConfiguration<ArticleToGroup>
    {
        #region Methods
        public override void Configure(EntityTypeBuilder<ArticleToGroup> builder)
        {
            builder.ToTable(nameof(ArticleToGroup));
            builder.HasKey(keyword => keyword.Id);

            // Both relationships are required, so a row cannot exist without a group and an
            // article; each side reaches its rows through its own collection.
            builder.HasOne(articletoGroup => articletoGroup.ArticleGroup)
                   .WithMany(articleGroup => articleGroup.ArticletoGroup)
                   .HasForeignKey(articletoGroup => articletoGroup.GroupId)
                   .IsRequired();

            builder.HasOne(articletoGroup => articletoGroup.Article)
                   .WithMany(article => article.ArticleToGroupRecords)
                   .HasForeignKey(articletoGroup => articletoGroup.ArticleId)
                   .IsRequired();

            base.Configure(builder);
        }

        #endregion
    }
}
