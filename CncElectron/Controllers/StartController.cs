/*
 * Serves the start page view, passing Program.StartTime to it as the ViewData version value.
 */
using Microsoft.AspNetCore.Mvc;

namespace CncElectron.Controllers
{
    public class StartController : Controller
    {
        public IActionResult Index()
        {
            ViewData["version"] = CncElectron.Program.StartTime;
            return View();
        }
    }
}
