/*
 * Sets the layout for every view under /Views/Login to the one named LoginPage; the view start
 * page runs before each of those views, which keep this layout unless they assign their own.
 */
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCore.Views_Login__ViewStart), @"mvc.1.0.view", @"/Views/Login/_ViewStart.cshtml")]
namespace AspNetCore
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"260a21503dfc2780ad52f4076ae1317669bd3151", @"/Views/Login/_ViewStart.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"36978f9db205bf14bf1ab6fffabbe2f0fa171e92", @"/Views/_ViewImports.cshtml")]
    public class Views_Login__ViewStart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// There is no await in the body, so it completes synchronously; that is why warning 1998
        /// is silenced around it.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // A bare name rather than a path, so the view engine finds the layout through its
            // normal view search locations.
            Layout = "LoginPage";
        }
        #pragma warning restore 1998
        /// <summary>
        /// The framework fills these RazorInject properties when it activates the page; private
        /// setters leave assignment to it alone.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
