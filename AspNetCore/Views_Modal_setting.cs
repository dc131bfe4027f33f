/*
 * Renders the settings modal markup for the view path `/Views/Modal/setting.cshtml` into the
 * response. `ExecuteAsync` writes three tag-helper elements: a stylesheet link at the start and
 * two script tags at the end. Between them it writes long literal HTML chunks, which contain
 * client-side templates inside `text/html` script blocks. Each of the three elements follows the
 * same sequence: begin a scope, attach a `UrlResolutionTagHelper`, build a `~/`-relative URL with
 * a `?v=` suffix from `ViewData["version"]`, run the helper, write its output, and end the scope.
 * The client-side template syntax in the literals (`{{...}}`, `translate`, `translateCss`) is sent
 * as text and is not evaluated by this class.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCore.Views_Modal_setting), @"mvc.1.0.view", @"/Views/Modal/setting.cshtml")]
namespace AspNetCore
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using System.Buffers;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line default
    /// <summary>
    /// These two SHA1 attributes record hashes of the view source and of the shared imports file,
    /// keyed by their paths, so the hosting layer can check the class against those sources.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"4ebf74cd06bb8768d80d10c5b5f993caa4e67870", @"/Views/Modal/setting.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"SHA1", @"36978f9db205bf14bf1ab6fffabbe2f0fa171e92", @"/Views/_ViewImports.cshtml")]
    public class Views_Modal_setting : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// Static and read-only, so every render shares this single `rel="stylesheet"` attribute,
        /// which is added to the link tag as-is, in double quotes.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("rel", new global::Microsoft.AspNetCore.Html.HtmlString("stylesheet"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag-helper element being rendered at the moment. Each `Begin`
        /// assigns it and each `End` replaces it, so it is only meaningful between a matching pair
        /// of calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// The runner executes every tag helper added to a context. One runner instance is reused
        /// for all three elements in a render.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily created scope manager. It stays null until the first
        /// element begins.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is created on first use and then kept for the rest of the page's
                // lifetime, so every `Begin`/`End` pair shares one manager and its nesting state.
                if (__backed__tagHelperScopeManager == null)
                {
                    // The page's own writing-scope delegates are passed in so the manager can
                    // redirect output into a buffer while a tag helper's body runs, and restore
                    // the normal writer afterwards.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// This field is reassigned for each element. Each `CreateTagHelper` call yields a separate
        /// helper, and each helper stays tied to the context it was added to, not to this field.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// CS1998 is suppressed around this method because the child-content lambdas passed to
        /// `Begin` are `async` but contain no `await`. The method body writes strictly in document
        /// order: link element, literal markup, then the two script elements. Reordering any step
        /// changes the emitted HTML.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Begins a self-closing `<link>` element. The id string only has to be unique per
            // element within this view. The empty async lambda is the child content, which is
            // empty because a self-closing tag has no body.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("link", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "4ebf74cd06bb8768d80d10c5b5f993caa4e678703384", async() => {
            }
            );
            // Attaching the URL resolution helper is what lets the `~/` prefix in `href` be turned
            // into an application-relative path at render time.
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            // The fixed `rel` attribute is added before `href`, so the link is written with `rel`
            // first.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // The count of 2 must match the number of `AddHtmlAttributeValue` calls before
            // `EndAddHtmlAttributeValues`: one fixed prefix and one runtime value.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "href", 2, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The final `true` marks this part as fixed text. For example, with a version of
            // `"12"` the two parts join into `~/css/views/modal/setting.css?v=12`, which the
            // helper then resolves against the application base path.
            AddHtmlAttributeValue("", 29, "~/css/views/modal/setting.css?v=", 29, 32, true);
#nullable restore
#line (1,61)-(1,81) "/Views/Modal/setting.cshtml"
// The final `false` marks this part as a runtime value. Changing `ViewData["version"]` changes the
// query string, which gives browsers a new URL for the stylesheet after a version bump.
AddHtmlAttributeValue("", 61, ViewData["version"], 61, 20, false);

#line default
#line hidden
#nullable disable
            // Closes the multi-part `href`, so the combined value is set on the context before the
            // helpers run.
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Runs the URL resolution helper, which may rewrite `href` in the output.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper set the content, the child-content delegate is run to fill it. Here
            // that delegate is empty, so the content remains empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // The element is written only after the helpers have run, so the resolved URL is what
            // reaches the response.
            Write(__tagHelperExecutionContext.Output);
            // `End` pops this element's scope. Every `Begin` needs a matching `End`, or the next
            // element would be treated as nested inside this one.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The inline style hides the `#J_fileGame` file input declared further down. The modal
            // header has two tabs, with `data-index` 1 and 2; the first is marked active. The
            // `setting-connector` panel starts with the `hide` class.
            WriteLiteral("\r\n<style>\r\n    #J_fileGame {\r\n        display: none;\r\n    }\r\n</style>\r\n<div class=\"gx-modal-content translate-modal-content\">\r\n    <script id=\"translate-modal-content-script\" type=\"text/html\">\r\n        <div class=\"gx-modal-header\">\r\n            <span class=\"ft-white-tr setting-modal-header-nav-item setting-modal-header-nav-item-active\" data-index=\"1\">\r\n                <span class=\"media-middle\">{{\'游戏设置\' | translate }}</span>\r\n            </span>\r\n            <span class=\"ft-white-tr setting-modal-header-nav-item\" data-index=\"2\">\r\n                <span class=\"media-middle\">{{\'辅助功能\' | translate }}</span>\r\n            </span>\r\n            <div class=\"header-window\">\r\n                <span class=\"header-close iconfont window-operation\" data-window=\"settingmodal\"\r\n                    data-type=\"hide\">&#xe602;</span>\r\n            </div>\r\n        </div>\r\n        <div class=\"setting-connector hide\">\r\n            <div class=\"setting-connector-bg ft-white\">\r\n                <div class=\"setting-connector-p\">\r\n          ");
            // The `(2-99)` click-count range appears only as display text next to a plain text
            // input. Nothing in this class enforces it. The literal ends in the middle of
            // `javascript:void`, and the next chunk continues it, so these chunks must stay
            // adjacent and in order.
            WriteLiteral(@"          <span class=""setting-connector-input hide relative"">
                        {{'点击次数' | translate }}：<input type=""text"" class=""gx-input"">
                        <div class=""ft-5A f12 mt20 setting-connector-p add"">(2-99)({{'先按下Shift，再按鼠标左键，即开始连点' | translate }})</div>
                    </span>
                    <br/>
                    <div class=""gx-check"" style=""margin-top:34px"">
                        <input type=""checkbox"" id=""connectorcheck"" data-name=""connector"" />
                        <label for=""connectorcheck"">
                            <span>{{'开启鼠标连点器' | translate }}</span>
                        </label>
                    </div>
                </div>
            </div>
            <div class=""text-center"" style=""margin-top: 36px;width: 101%;"">
                <a href=""javascript:void(0)"" ondragstart=""return false""
                    class=""setting-btn btn-style btn-middle-blue J_settingbtn"">{{'确定' | translate }}</a>
                <a href=""javascript:void");
            // Continues the anchor `href` split at the end of the previous chunk. Inserting any
            // write between the two chunks would break the URL.
            WriteLiteral(@"(0)"" ondragstart=""return false""
                    class=""setting-btn btn-style btn-style-ash J_settingClose"">{{'取消' | translate }}</a>
            </div>
        </div>
        <div class=""setting-index"">
            <div class=""relative"">
                <div class=""setting-error alert-error"">
    
                </div>
            </div>
            <div class=""modal-content {{'modal-content' | translateCss }}"">
                <div");
            // With zero attribute values, this pair writes the prefix ` class="` and the suffix
            // `"`. The result is an empty `class` attribute on the `div` that the previous chunk
            // left open.
            BeginWriteAttribute("class", " class=\"", 2585, "\"", 2593, 0);
            EndWriteAttribute();
            // The resolution and display-mode menus are written with empty `gx-menu-in` and
            // `gx-menu-ul` containers. Their items come from the `resolving-select-ul-script`
            // template, not from this class.
            WriteLiteral(">\r\n                    <div class=\"{{\'setting-left\' | translateCss }}\">\r\n                        <span class=\"f14 ft-white\">{{\'屏幕分辨率\' | translate }}：</span>\r\n                    </div>\r\n                    <div class=\"setting-right\">\r\n                        <div class=\"gx-menu setting-select resolving-select\">\r\n                            <span class=\"caret\"></span>\r\n                            <div class=\"gx-menu-in\">\r\n    \r\n                            </div>\r\n                            <div class=\"gx-menu-ul resolving-select-ul\">\r\n    \r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"mt20\">\r\n                    <div class=\"{{\'setting-left\' | translateCss }}\">\r\n                        <span class=\"f14 ft-white\">{{\'显示模式\' | translate }}：</span>\r\n                    </div>\r\n       ");
            WriteLiteral(@"             <div class=""setting-right"">
                        <div class=""gx-menu setting-select resolvingType-select"">
                            <span class=""caret""></span>
                            <div class=""gx-menu-in"">
    
                            </div>
                            <div class=""gx-menu-ul resolvingType-select-ul"">
    
                            </div>
                        </div>
                    </div>
                </div>
                <div class=""mt20 relative"">
                    <div class=""{{'setting-left' | translateCss }}"">
                        <span class=""f14 ft-white"">{{'运行方式' | translate }}：</span>
                    </div>
                    <div class=""setting-right"">
                        <div class=""gx-check mr20"">
                            <input type=""radio"" id=""setting-select-cup"" name=""singleCpu"" value=""true"" checked>
                            <label for=""setting-select-cup"">
                            ");
            // Both radios share `name="singleCpu"`, so only one can be selected. The first, with
            // value `"true"`, is checked by default. The values are the strings `"true"` and
            // `"false"`, not booleans.
            WriteLiteral(@"    {{'单核CPU' | translate }}
                            </label>
                        </div>
                        <div class=""gx-check"">
                            <input type=""radio"" id=""setting-select-cuptwo"" name=""singleCpu"" value=""false"">
                            <label for=""setting-select-cuptwo"">
                                {{'多核CPU' | translate }}
                            </label>
                        </div>
                    </div>
                </div>
                <div class=""mt15 relative"">
                    <div class=""{{'setting-left' | translateCss }}"">
                        <span class=""f14 ft-white"">{{'游戏路径' | translate }}：</span>
                    </div>
                    <div class=""setting-right"">
                        <div class=""J_fileGameUrl_autoloading hide"">
                            <div class=""typing_loader""></div>
                        </div>
                        <div class=""input-group login-gx-input setting-file"">
                        ");
            // The `label for="J_fileGame"` wraps the folder icon, so clicking the icon opens the
            // hidden file input. That input has `multiple` set, accepts `.exe`, and carries both
            // the `hide` class and the inline `display: none` rule.
            WriteLiteral("    <input type=\"text\" class=\"gx-input form-control J_fileGameUrl\" placeholder=\"{{\'请输入游戏路径\' | translate }}\">\r\n                            <div class=\"input-group-addon\">\r\n                                <label for=\"J_fileGame\" class=\"update-file\">\r\n                                    <svg t=\"1640675959456\" class=\"icon\" viewBox=\"0 0 1024 1024\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" p-id=\"3951\" height=\"16\"><path d=\"M408.064 64c39.808 0 77.632 17.728 103.616 48.64h304.448c112.384 0 204.48 91.392 207.808 206.336l0.064 6.272v20.48h-0.256a42.88 42.88 0 0 1 0.256 4.928v460.672C1024 928.768 930.944 1024 816.128 1024H207.872C93.056 1024 0 928.768 0 811.328V276.672C0 159.232 93.056 64 207.872 64h200.192z m0 85.12H207.872c-68.864 0-124.736 57.088-124.736 127.552v534.656c0 70.464 55.872 127.616 124.8 127.616h608.192c68.864 0 124.736-57.152 124.736-127.616V393.152H626.752a136.64 136.64 0 0 1-126.72-87.68l-2.112-5.504-39.424-114.432a53.56");
            WriteLiteral("8 53.568 0 0 0-50.432-36.48z m32.64 546.752c22.336 0 40.64 18.048 41.6 40.832a42.24 42.24 0 0 1-38.144 44.16l-3.456 0.128h-190.08a41.984 41.984 0 0 1-41.472-40.832 42.24 42.24 0 0 1 38.08-44.16l3.392-0.128h190.08z m375.424-498.176H550.848l25.536 73.92c7.04 20.48 25.216 34.752 46.4 36.352l3.968 0.192h312.96c-8.128-61.376-58.048-107.84-118.464-110.4l-5.12-0.064z\" p-id=\"3952\" fill=\"#ffffff\"></path></svg>\r\n                                </label>\r\n                            </div>\r\n                            <input type=\"file\" multiple id=\"J_fileGame\" class=\"hide\" accept=\".exe\">\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div>\r\n                    <div class=\"{{\'setting-left\' | translateCss }}\">\r\n                    </div>\r\n                    <div class=\"setting-right\">\r\n             ");
            // These anchors do nothing by themselves. `href` is `javascript:void(0)` and
            // `ondragstart` returns false to stop dragging, so any action has to be bound by
            // script through the `J_` classes.
            WriteLiteral(@"           <a href=""javascript:void(0)"" ondragstart=""return false""
                            class=""J_setting-autoUrl text-nowrap ft-icon"">
                            <span class=""iconfont f16"">&#xe654;</span>
                            <span class=""f12"">{{'自动搜索' | translate }}</span>
                        </a>
                        <a href=""javascript:void(0)"" ondragstart=""return false""
                            class=""J_setting-downGame text-nowrap ft-icon"">
                            <span class=""iconfont f16"">&#xe68e;</span>
                            <span class=""f12"">{{'下载游戏' | translate }}</span>
                        </a>
                    </div>
                </div>
                <div class=""mt10"">
                    <div class=""{{'setting-left' | translateCss }}"">
                        <span class=""f14 ft-white"">{{'切换语言' | translate }}：</span>
                    </div>
                    <div class=""setting-right"">
                        <div class=""gx-menu setting-select language-select"">
                            <span class=""caret""></span>
                    ");
            // The language menu is fixed to two entries, with `data-type` values `zh` and `en`.
            // Its visible label is always written as the Chinese entry, whatever language is
            // active.
            WriteLiteral(@"        <div class=""gx-menu-in"">
                                    简体中文
                            </div>
                            <div class=""gx-menu-ul"">
                                <div class=""gx-menu-li"" >
                                    <a href=""javascript:void(0)"" data-type=""zh"">简体中文</a>
                                </div>
                                <div class=""gx-menu-li"" >
                                    <a href=""javascript:void(0)"" data-type=""en"" >English</a>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
                <div class=""mt20"">
                    <div class=""gx-check mr5"">
                        <input type=""checkbox"" id=""settingCheckbox"" />
                        <label for=""settingCheckbox"" class=""f14 ft-white settingCheckboxlabel"">
                            {{'跳过结束界面' | translate }}
                        </label>
                    </div>
              ");
            // The confirm and cancel links here reuse `J_settingbtn` and `J_settingClose`, which
            // also appear in the connector panel. A handler selected by class matches both pairs.
            // The resolution template that follows branches on `type`. When `type == 1`, it lists
            // display modes and skips any option whose `code` is `'Default'`. Otherwise it lists
            // sizes and adds a translated full-screen note when `item.isFull` is set.
            WriteLiteral(@"  </div>
                <div class=""text-center mt20"" style=""margin-left: -20px;"">
                    <a href=""javascript:void(0)"" ondragstart=""return false""
                        class=""setting-btn btn-style btn-middle-blue J_settingbtn"">{{'确定' | translate }}</a>
                    <a href=""javascript:void(0)"" ondragstart=""return false""
                        class=""setting-btn btn-style btn-style-ash J_settingClose"">{{'取消' | translate }}</a>
                </div>
            </div>
        </div>
    </script>
</div>
<script id=""resolving-select-ul-script"" type=""text/html"">
    {{if type == 1}}
    {{each options as item i}}
        {{if item.code != 'Default'}}
        <div class=""gx-menu-li resolvingtype-a"" data-type=""{{item.code}}"">
            {{item.name | translate}}
        </div>
        {{/if}}
    {{/each}}
    {{else}}
    {{each options as item i}}
    <div class=""gx-menu-li resolving-a"" data-type=""{{item.size}}"">
        {{item.size}}
        {{if item.isFull}}({{'全屏适配' | translate }}){{/if}}
    </di");
            // The download dialog uses `data-backdrop="static"` and `data-keyboard="false"`, so
            // clicking the backdrop or pressing Escape does not close it. The progress text starts
            // at `0%`, and the download and unzip bars are both present.
            WriteLiteral("v>\r\n    {{/each}}\r\n    {{/if}}\r\n</script>\r\n<div class=\"modal fade\" id=\"DownGameModal\" data-keyboard=\"false\" tabindex=\"-1\" role=\"dialog\" data-backdrop=\"static\"\r\n    aria-labelledby=\"DownGameModal\">\r\n    <script id=\"DownGameModal-script\" type=\"text/html\">\r\n        <div class=\"modal-dialog \" role=\"document\">\r\n            <div class=\"DownGameModal-content ft-A1\">\r\n                <div class=\"f16 DownGameText\"><span class=\"iconfont mr10 f16\">&#xe64b;</span>{{ \'游戏下载中\' | translate }}</div>\r\n                <div class=\"f16 DownGameZip\"><span class=\"iconfont mr10 f16\">&#xe64b;</span>{{ \'游戏解压中\' | translate }}</div>\r\n                <div class=\"mt20\">\r\n                    <div class=\"DownGameModal-pre\">\r\n                        <div class=\"DownGameModal-bor\"></div>\r\n                    </div>\r\n                    <div class=\"DownGameModal-zip\">\r\n                        <div class=\"DownGameModal-bor\"></div>\r\n                    </div>\r\n                    <span class=\"f12 ml10 DownGameModal-num\">0%</span>\r\n           ");
            // Only the cancel link carries `data-dismiss="modal"`, so it is the only element in
            // this markup that closes the dialog.
            WriteLiteral(@"     </div>
                <div class=""mt20"">
                    <a href=""javascript:void(0)"" ondragstart=""return false""
                        class=""setting-btn btn-style btn-middle-blue J_DownGameModal-close"" data-dismiss=""modal"">
                        {{ '取消下载' | translate }}</a>
                </div>
            </div>
        </div>
    </script>
</div>
");
            // Begins a `<script>` element written with both start and end tags. Browsers need the
            // explicit closing tag for script elements, which is why this is not self-closing like
            // the link.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "4ebf74cd06bb8768d80d10c5b5f993caa4e6787017709", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "src", 2, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Same two-part pattern as the stylesheet. With version `"12"`, the `src` becomes
            // `~/js/layouts/template.helper.js?v=12` before resolution.
            AddHtmlAttributeValue("", 12007, "~/js/layouts/template.helper.js?v=", 12007, 34, true);
#nullable restore
#line (163,41)-(163,61) "/Views/Modal/setting.cshtml"
// The same `ViewData["version"]` value is reused here, so all three URLs change together when it
// changes.
AddHtmlAttributeValue("", 12041, ViewData["version"], 12041, 20, false);

#line default
#line hidden
#nullable disable
            // Must follow both parts. The count of 2 passed to `BeginAddHtmlAttributeValues` has
            // to match the two parts added.
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Runs the resolution helper for this script's `src`, using the same shared runner.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the first script scope before the second begins, so the two scripts are written
            // as siblings, not nested.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Writes a line break between the two script tags.
            WriteLiteral("\r\n");
            // Begins the second script element with its own unique id string. This script is
            // written after `template.helper.js`, so that file appears first in the page.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "4ebf74cd06bb8768d80d10c5b5f993caa4e6787019228", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "src", 2, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // With version `"12"`, this produces `~/js/views/modal/setting.js?v=12` before the
            // helper resolves `~/`.
            AddHtmlAttributeValue("", 12087, "~/js/views/modal/setting.js?v=", 12087, 30, true);
#nullable restore
#line (164,37)-(164,57) "/Views/Modal/setting.cshtml"
AddHtmlAttributeValue("", 12117, ViewData["version"], 12117, 20, false);

#line default
#line hidden
#nullable disable
            // Closes the `src` value after its two parts. The helpers run only after this call.
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Ends the last scope. The context now returns to the top level, with no element open.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked with this attribute are assigned by the view activator before
        /// rendering. The setters are private, so only the framework sets them, not callers.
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
