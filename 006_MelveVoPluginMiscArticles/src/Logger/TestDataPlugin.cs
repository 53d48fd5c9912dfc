/*
 * Declares a class with no members, registered as a single instance.
 */
using Nop.Core;
using Nop.Core.Domain.Logging;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Misc.Articles.Logger
{
    public class TestDataPlugin
    {
    }
}
