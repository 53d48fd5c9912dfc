/*
 * Declares one admin permission for managing articles and grants it by default to the
 * administrators role.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Customers;
using Nop.Services.Security;

namespace MelveVo.Plugin.Misc.Articles.Security
{
    /// <summary>
    /// The articles' permission, granted to the administrators
    /// </summary>
    public class ArticlePermissionProvider : IPermissionProvider
    {
        /// <summary>
        /// A single static instance is used by both methods, so the declared and the default
        /// permission are the same record.
        /// </summary>
        public static readonly PermissionRecord AccessManageArticle = new PermissionRecord { Name = "Admin area. Manage articles", SystemName = "AccessManageArticle", Category = "Plugin" };

        public virtual IEnumerable<PermissionRecord> GetPermissions()
        {
            return new[] { AccessManageArticle };
        }

        public virtual HashSet<(string systemRoleName, PermissionRecord[] permissions)> GetDefaultPermissions()
        {
            return new HashSet<(string, PermissionRecord[])> { (NopCustomerDefaults.AdministratorsRoleName, new[] { AccessManageArticle }) };
        }
    }
}
