/*
 * Provides a POST action that hands a task type and key to the injected runner, and answers 204 No
 * Content whether or not the task was started.
 */
using MelveVo.Plugin.Misc.PriceManager.Service;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;

namespace MelveVo.Plugin.Misc.PriceManager.Controllers
{
    public class PriceManagerTaskController : Controller
    {
        #region Fields
       
        private readonly IAsyncRunner _asyncRunner;
        #endregion

        #region Ctor
        public PriceManagerTaskController(IAsyncRunner asyncRunner)
        {
            _asyncRunner = asyncRunner;
        }
        #endregion

        #region Methods
        [HttpPost]
        public virtual IActionResult RunTask(string typetask, string taskkey)
        {
            // Skips starting a task when the runner reports one in progress or the type is blank;
            // callers get the same response either way.
            if (_asyncRunner.IsRunning())
                return NoContent();
            if (string.IsNullOrWhiteSpace(typetask))
                return NoContent();

            _asyncRunner.RunTaskSync(typetask, taskkey);
            return NoContent();
        }
        #endregion
    }
}
