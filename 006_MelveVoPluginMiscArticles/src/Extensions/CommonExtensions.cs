/*
 * Pages a sequence by a one-based page number: page 3 with size 10 skips 20 items and takes the
 * next 10.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVo.Plugin.Misc.Articles.Models.Admin;

namespace MelveVo.Plugin.Misc.Articles.Extensions
{
    public static class CommonExtensions
    {
        public static IEnumerable<T> PagedForCommand<T>(this IEnumerable<T> current, DataSourceRequest command)
        {
            return current.Skip((command.Page - 1) * command.PageSize).Take(command.PageSize);
        }
    }
}
