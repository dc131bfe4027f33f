/*
 * Serves the Styleui index view without any view data or model.
 */
using Microsoft.AspNetCore.Mvc;

namespace CncElectron.Controllers
{
    public class StyleuiController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

    }
}
