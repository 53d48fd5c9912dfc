using System.Data.Common;
using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.Articles.Data
{
    /// <summary>
    /// Represents an article group navigation mapping configuration
    /// </summary>
    public class ArticleGroupNavigationMap : NopQueryTypeConfiguration<ArticleGroupNavigation>
    {
        #region Methods

        
        #endregion
    }
}
