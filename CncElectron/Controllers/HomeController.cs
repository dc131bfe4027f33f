/*
 * Serves the plain Index and Privacy views, plus an Error view that shows the current activity id,
 * or the request's trace identifier when no activity is running.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using CncElectron.Models;

namespace CncElectron.Controllers
{
    public class HomeController : Controller
    {
       
        public HomeController()
        {

        }

        public IActionResult Index()
        {
            return View();
        }

        public IActionResult Privacy()
        {
            return View();
        }

        /// <summary>
        /// Caching is turned off so each error page shows the id of its own request.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

    }
}
