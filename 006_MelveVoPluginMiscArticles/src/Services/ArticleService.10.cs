using MelveVo.Plugin.Misc.Articles.Domain;
using Microsoft.EntityFrameworkCore;
using Nop.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Localization;
using Nop.Core;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.Articles.Services
{
    public partial class ArticleService : IArticleService
    {
        #region Methods     
        
        public List<ArticleGroupNavigation> GetArticleNavigation(string commaSeparatedAllowedCustomerRoleIds)
        {
            List<ArticleGroupNavigation> result = new List<ArticleGroupNavigation>();

            var roleIds = string.Join(",", (commaSeparatedAllowedCustomerRoleIds ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => id.Trim())
                .Where(id => int.TryParse(id, out _)));

            var dbcontext = _dbContext as DbContext;
            var connection = dbcontext.Database.GetDbConnection();
            var isClosed = connection.State == System.Data.ConnectionState.Closed;

            try
            {
                if (isClosed) connection.Open();
                var _command = dbcontext.Database.GetDbConnection().CreateCommand();
                _command.CommandText = string.Format(MelveVo.Plugin.Misc.Articles.StoredProcedures.GetArticleNavigation,
                    roleIds,
                    _storeContext.CurrentStore.Id,
                    _workContext.WorkingLanguage.Id,                    
                    _ArticlesSettings.ShowArticleGroupArticleNumber,
                    _ArticlesSettings.ShowGroupArticleNumberIncludingSubgroups,
                    _ArticlesSettings.ShowArticlesInArticleGroupNavigation);

                _command.CommandType = System.Data.CommandType.Text;
                using (System.Data.Common.DbDataReader reader = _command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new MelveVo.Plugin.Misc.Articles.Domain.ArticleGroupNavigation
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Name = reader["Name"].ToString(),
                            ParentGroupId = Convert.ToInt32(reader["ParentGroupId"]),
                            NumberOfArticles = Convert.ToInt32(reader["NumberOfArticles"]),
                            IsGroup = Convert.ToBoolean(reader["IsGroup"]),
                            SeName = reader["SeName"].ToString(),
                            Level = Convert.ToInt32(reader["Level"]),
                            DisplayOrder = Convert.ToInt32(reader["DisplayOrder"]),

                        });
                    }
                }
            }
            catch
            {
                result = new List<ArticleGroupNavigation>();
            }
            finally
            {
                if (isClosed && connection.State == System.Data.ConnectionState.Open) connection.Close();
            }

            return result;
        }
        #endregion
    }
}
