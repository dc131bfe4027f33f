/*
 * A view-start page for the views under /Views/Details: before each of those views renders,
 * ExecuteAsync runs and sets Layout to "DetailsPage", so they all share that layout unless a view
 * sets its own. The assembly attribute ties the class to the path /Views/Details/_ViewStart.cshtml
 * for the view engine. The framework fills the inject properties before ExecuteAsync runs. Warning
 * 1591, about missing XML comments on public members, is off for the whole file.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCore.Views_Details__ViewStart), @"mvc.1.0.view", @"/Views/Details/_ViewStart.cshtml")]
namespace AspNetCore
{
    #line hidden
    #line 1 "/Views/Details/_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "/Views/Details/_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "/Views/Details/_ViewStart.cshtml"
    
    #line default
    #line hidden
    #line 1 "/Views/Details/_ViewStart.cshtml"
    using System.Threading.Tasks;
    
    #line default
    #line hidden
    #line 3 "/Views/Details/_ViewStart.cshtml"
    using Microsoft.AspNetCore.Mvc;
    
    #line default
    #line hidden
    #line 4 "/Views/Details/_ViewStart.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;
    
    #line default
    #line hidden
    #line 5 "/Views/Details/_ViewStart.cshtml"
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    
    #line default
    #line hidden
    #line 1 "/Views/_ViewImports.cshtml"
    
    #line default
    #line hidden
    #line 2 "/Views/_ViewImports.cshtml"
    using System.Net.Http;
    
    #line default
    #line hidden
    #line 3 "/Views/_ViewImports.cshtml"
    using System.Threading.Tasks;
    
    #line default
    #line hidden
    #line 4 "/Views/_ViewImports.cshtml"
    using HeyRed.Mime;
    
    #line default
    #line hidden
    #line 5 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc;
    
    #line default
    #line hidden
    #line 6 "/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.Rendering;
    
    #line default
    #line hidden
    #line 7 "/Views/_ViewImports.cshtml"
    using Microsoft.Extensions.Options;
    
    #line default
    #line hidden
    /// <summary>
    /// Each attribute pairs a source path with the SHA1 of that source, so the framework can tell
    /// whether this class still matches the .cshtml files it came from.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"93f511941214ac4c5710ae4c4986c5b07bc0b1ee", @"/Views/Details/_ViewStart.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"36978f9db205bf14bf1ab6fffabbe2f0fa171e92", @"/Views/_ViewImports.cshtml")]
    public class Views_Details__ViewStart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #line hidden
        #pragma warning disable 1998
        /// <summary>
        /// Warning 1998 is off here because the method is async yet awaits nothing; it only assigns
        /// Layout and writes no output.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #line 2 "/Views/Details/_ViewStart.cshtml"
  
    // The name has no path or extension, so the view engine looks for a layout view named
    // DetailsPage in its usual search locations.
    Layout = "DetailsPage";

#line default
#line hidden
        }
        #pragma warning restore 1998
        /// <summary>
        /// The inject attribute makes the framework set this property and the four below, one per
        /// service; the private setters keep other code from replacing them.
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
