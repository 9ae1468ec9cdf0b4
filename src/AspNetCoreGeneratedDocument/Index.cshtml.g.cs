#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.MasterLanguageSwitcherViews_Views_Index), @"mvc.1.0.view", @"/MasterLanguageSwitcherViews/Views/Index.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.Configuration;
    using Microsoft.AspNetCore.Antiforgery;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using System.Text.Encodings.Web;
    using EPiServer.Framework.Web.Resources;
    using EPiServer.ServiceLocation;
    using EPiServer.Framework.Routing;
    using EPiServer.Web;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using EPiServer.Shell;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/MasterLanguageSwitcherViews/Views/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class MasterLanguageSwitcherViews_Views_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<MasterLanguageSwitcher.ViewModels.MasterLanguageSwitcherViewModels>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");

Layout = "/CmsUIViews/Views/Shared/CommonLayout.cshtml";
string adminModuleCss = Paths.ToClientResource("Settings", "ClientResources/dist/admin.bundle.css");
string styleCss = Paths.ToClientResource(typeof(MasterLanguageSwitcher.ViewModels.MasterLanguageSwitcherViewModels), "ClientResources/Styles/style.css");
AntiforgeryTokenSet antiforgeryToken = Antiforgery.GetAndStoreTokens(this.Context);

            WriteLiteral("\r\n");
            DefineSection("header", async() => {
                WriteLiteral("\r\n    <!-- Admin CSS -->\r\n    <link");
                BeginWriteAttribute("href", " href=\"", 703, "\"", 725, 1);
                WriteAttributeValue("", 710, adminModuleCss, 710, 15, false);
                EndWriteAttribute();
                WriteLiteral(" type=\"text/css\" rel=\"stylesheet\" />\r\n    ");
                Write(ClientResources.RenderResources("ShellCore"));
                WriteLiteral("\r\n    ");
                Write(ClientResources.RenderResources("ShellCoreLightTheme"));
                WriteLiteral("\r\n    <link");
                BeginWriteAttribute("href", " href=\"", 885, "\"", 901, 1);
                WriteAttributeValue("", 892, styleCss, 892, 9, false);
                EndWriteAttribute();
                WriteLiteral(" type=\"text/css\" rel=\"stylesheet\" />\r\n    <!-- Antiforgery token required by cms-global-state.js for CMS API calls (e.g. content tree) -->\r\n    <input type=\"hidden\"");
                BeginWriteAttribute("name", " name=\"", 1066, "\"", 1104, 1);
                WriteAttributeValue("", 1073, antiforgeryToken.FormFieldName, 1073, 31, false);
                EndWriteAttribute();
                BeginWriteAttribute("value", " value=\"", 1105, "\"", 1143, 1);
                WriteAttributeValue("", 1113, antiforgeryToken.RequestToken, 1113, 30, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n\r\n    <style>\r\n        html, body {\r\n            height: 100%;\r\n        }\r\n\r\n        body {\r\n            background-color: #fff;\r\n        }\r\n\r\n        .container {\r\n            padding: 16px;\r\n            border-top: 1px solid #D6D6D6;\r\n            margin-left: 0 !important;\r\n            margin-right: 0 !important;\r\n            width: 800px !important;\r\n            font-size: 14px !important;\r\n        }\r\n\r\n            .container h1 {\r\n                margin-bottom: 32px;\r\n            }\r\n\r\n        .formField {\r\n            display: flex;\r\n            justify-content: space-between;\r\n            margin-bottom: 20px;\r\n            gap: 16px;\r\n            align-items: center;\r\n        }\r\n\r\n        .form-select {\r\n            min-width: 180px;\r\n            height: 33px;\r\n            border: 1px solid #2630fb;\r\n            border-radius: 4px;\r\n            padding-left: 10px;\r\n            font-size: 13px;\r\n            color: #2630fb;\r\n        }\r\n\r\n        .axiom-checkbox label {\r\n            margin-left: 8px;\r\n        }\r\n\r\n        .caution {\r\n            border: 1px solid #f5c6cb;\r\n            background: #f8d7da;\r\n            color: #721c24;\r\n            padding: 12px;\r\n            border-radius: 6px;\r\n            margin-top: 16px;\r\n            width: 765px;\r\n        }\r\n\r\n        .row-th {\r\n            background-color: #f0f0f0;\r\n        }\r\n\r\n        /* green */\r\n        .row-switched td {\r\n            background-color: #d4edda;\r\n            color: #155724;\r\n        }\r\n\r\n        /* blue */\r\n        .row-converted td {\r\n            background-color: #cce5ff;\r\n            color: #004085;\r\n        }\r\n\r\n        /* yellow */\r\n        .row-skipped td {\r\n            background-color: #fff3cd;\r\n            color: #856404;\r\n        }\r\n\r\n        /* red */\r\n        .row-failed td {\r\n            background-color: #f8d7da;\r\n            color: #721c24;\r\n        }\r\n\r\n        #overlay {\r\n            display: none; /* hidden by default */\r\n            position: fixed;\r\n            top: 0;\r\n            left: 0;\r\n            width: 100%;\r\n            height: 100%;\r\n            background: rgba(255, 255, 255, 0.8);\r\n            z-index: 9999; /* keep it on top */\r\n            display: flex;\r\n            align-items: center;\r\n            justify-content: center;\r\n        }\r\n\r\n        .spinner {\r\n            border: 6px solid #f3f3f3;\r\n            border-top: 6px solid #2630fb;\r\n            border-radius: 50%;\r\n            width: 50px;\r\n            height: 50px;\r\n            animation: spin 1s linear infinite;\r\n        }\r\n\r\n        ");
                WriteLiteral(@"@keyframes spin {
            0% {
                transform: rotate(0deg);
            }

            100% {
                transform: rotate(360deg);
            }
        }

    </style>
");
            }
            );
            WriteLiteral("\r\n");
            DefineSection("mainContent", async() => {
                WriteLiteral("\r\n    <div style=\"height: calc(100vh - 40px);\">\r\n        <div class=\"content-area-container\">\r\n            <div class=\"axiom-layout-grid-container content-types-container\">\r\n                <div class=\"axiom-layout-grid\">\r\n                    <div class=\"axiom-layout-grid__cell axiom-layout-grid__cell--span-4-small axiom-layout-grid__cell--span-8-medium axiom-layout-grid__cell--span-12-large axiom-layout-grid__cell--span-12-xlarge\">\r\n                        <div class=\"axiom-grid-container content-types-list\">\r\n                            <div class=\"epi-padding\">\r\n\r\n                                <div class=\"axiom-grid__cell axiom-grid__cell--span-4-small axiom-grid__cell--span-8-medium axiom-grid__cell--span-12-large\">\r\n                                    <div class=\"axiom-grid-container soft-double--top soft-quad--sides\" style=\"padding-bottom: 0;\">\r\n                                        <div class=\"axiom-grid\">\r\n                                            <div class=\"axiom-grid__cell axiom-grid__cell--s");
                WriteLiteral(@"pan-4-small axiom-grid__cell--span-8-medium axiom-grid__cell--span-12-large"">
                                                <div class=""epi-main-header"">
                                                    <h1 class=""epi-uif-typography mdc-typography--headline1"">Master Language Switcher</h1>
                                                </div>
                                            </div>
                                            <div class=""axiom-grid__cell axiom-grid__cell--span-4-small axiom-grid__cell--span-8-medium axiom-grid__cell--span-12-large"">
                                                <p class=""epi-uif-typography mdc-typography--body1"">
                                                    This tool automatically promotes the target language to master.
                                                </p>
                                                <p class=""epi-uif-typography mdc-typography--body2"">
                                                    If a target language");
                WriteLiteral(@" branch already exists, it becomes the master; otherwise, the current master is converted to the target language and promoted to master.
                                                </p>
                                                <p class=""epi-uif-typography mdc-typography--body2"">
                                                    Any <strong>blocks placed in the page’s content areas</strong> are also processed during the switch, so both the page and its related blocks remain in sync.
                                                </p>

                                                <div class=""caution"">
                                                    <strong>⚠️ Caution:</strong>
                                                    <ul style=""margin-top:8px; margin-bottom:0; padding-left:20px;"">
                                                        <li>This operation updates the database directly, bypassing normal CMS safeguards.</li>
                                                ");
                WriteLiteral(@"        <li>Large operations may cause <strong>timeouts</strong> in the UI or API.</li>
                                                        <li>Concurrent operations could result in <strong>database locks</strong> and slow down publishing or editing.</li>
                                                        <li>Switching many pages, blocks, or media at once may temporarily affect <strong>site performance</strong>.</li>
                                                        <li>We recommend running this tool during <strong>off-peak hours</strong> or in smaller batches.</li>
                                                        <li>Always ensure you have a <strong>database backup</strong> before running bulk language switches.</li>
                                                    </ul>
                                                </div>
                                            </div>


                                        </div>
                                    </div>
      ");
                WriteLiteral(@"                          </div>

                                <div class=""epi-paddingVertical-small"" id=""divMainArea"">
                                    <div id=""divContentInstances"">

                                        <div class=""axiom-grid__cell axiom-grid__cell--span-4-small axiom-grid__cell--span-8-medium axiom-grid__cell--span-12-large content-table"">
                                            <div class=""container"">

                                                <div class=""formField"">
                                                    <optimizely-typography type=""caption"" text=""Page to process:""></optimizely-typography>
                                                    <optimizely-content-tree id=""content-tree""></optimizely-content-tree>
                                                </div>

                                                <div class=""formField"">
                                                    <optimizely-typography type=""caption"" text=""Target langua");
                WriteLiteral(@"ge:""></optimizely-typography>
                                                    <select class=""form-select"" id=""select-target-culture"" name=""targetCulture"">
");
 foreach (var item in Model.LanguageBranches) { 
                WriteLiteral("                                                            <option");
                BeginWriteAttribute("value", " value=\"", 9439, "\"", 9458, 1);
WriteAttributeValue("", 9447, item.Value, 9447, 11, false);
                EndWriteAttribute();
                WriteLiteral(">");
Write(item.Text);
                WriteLiteral("</option>\r\n");
                                                    }
                WriteLiteral("                                                    </select>\r\n                                                </div>\r\n\r\n                                                <div class=\"formField\">\r\n                                                    <span class=\"axiom-typography--caption\">Process children:</span>\r\n                                                    <div class=\"axiom-checkbox\">\r\n                                                        <input class=\"axiom-checkbox__input\" id=\"chk-process-children\" name=\"processChildren\" type=\"checkbox\">\r\n                                                        <label for=\"chk-process-children\">\r\n                                                            Execute on the page and all child pages recursively.\r\n                                                        </label>\r\n                                                    </div>\r\n                                                </div>\r\n\r\n                                                <optimizely-button id=\"change-la");
                WriteLiteral(@"nguage"" buttonStyle=""highlight"" text=""Change Language""></optimizely-button>
                                            </div>
                                            <div id=""overlay"" style=""display:none;"">
                                                <div class=""spinner""></div>
                                            </div>

                                            <div class=""container"">
                                                <div id=""result""></div>
                                            </div>
                                        </div>
                                    </div>
                                </div>

                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>
    <script type=""text/javascript"">
        const resultDiv = document.getElementById(""result"");
        let table;
        let rootContentId;

        const overlay = document.");
                WriteLiteral(@"getElementById(""overlay"");

        function showOverlay() {
            overlay.style.display = ""flex"";
        }

        function hideOverlay() {
            overlay.style.display = ""none"";
        }

        function actionLabel(action) {
            const enumMap = {
                0: ""Switched"",
                1: ""Converted"",
                2: ""Skipped (Already Master)"",
                3: ""Failed"",
                ""Switched"": ""Switched"",
                ""Converted"": ""Converted"",
                ""SkippedAlreadyMaster"": ""Skipped (Already Master)"",
                ""Failed"": ""Failed""
            };

            return enumMap.hasOwnProperty(action) ? enumMap[action] : ""Unknown"";
        }

        function rowClass(action) {
            const classMap = {
                0: ""row-switched"",          // green
                1: ""row-converted"",         // blue
                2: ""row-skipped"",           // yellow
                3: ""row-failed"",            // red
           ");
                WriteLiteral(@"     ""Switched"": ""row-switched"",
                ""Converted"": ""row-converted"",
                ""SkippedAlreadyMaster"": ""row-skipped"",
                ""Failed"": ""row-failed""
            };

            return classMap.hasOwnProperty(action) ? classMap[action] : """";
        }

        function ensureTable() {
            if (!table) {
                table = document.createElement(""table"");
                table.style.width = ""100%"";
                table.style.borderCollapse = ""collapse"";
                table.innerHTML = `
                    <thead>
                        <tr class=""row-th"">
                            <th style=""border:1px solid #ddd; padding:6px;"">Type</th>
                            <th style=""border:1px solid #ddd; padding:6px;"">Content</th>
                            <th style=""border:1px solid #ddd; padding:6px;"">Action</th>
                            <th style=""border:1px solid #ddd; padding:6px;"">Message</th>
                        </tr>
                   ");
                WriteLiteral(@" </thead>
                    <tbody></tbody>
                `;
                resultDiv.appendChild(table);
            }
        }

        function addPageWithBlocks(pageResult) {
            ensureTable();
            const tbody = table.querySelector(""tbody"");

            // Add page row
            const pageRow = document.createElement(""tr"");
            pageRow.className = rowClass(pageResult.page.action);
            pageRow.innerHTML = `
                <td style=""border:1px solid #ddd; padding:6px; font-weight:bold;"">Page</td>
                <td style=""border:1px solid #ddd; padding:6px;"">${pageResult.page.contentId}</td>
                <td style=""border:1px solid #ddd; padding:6px;"">${actionLabel(pageResult.page.action)}</td>
                <td style=""border:1px solid #ddd; padding:6px;"">${pageResult.page.message}</td>
            `;
            tbody.appendChild(pageRow);

            // Add block rows
            (pageResult.blocks || []).forEach(block => {
        ");
                WriteLiteral(@"        const blockRow = document.createElement(""tr"");
                blockRow.className = rowClass(block.action);
                blockRow.innerHTML = `
                    <td style=""border:1px solid #ddd; padding:6px; padding-left:20px;"">Block</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${block.contentId}</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${actionLabel(block.action)}</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${block.message}</td>
                `;
                tbody.appendChild(blockRow);
            });
        }

        function addMedia(mediaItems) {
            ensureTable();
            const tbody = table.querySelector(""tbody"");

            mediaItems.forEach(media => {
                const mediaRow = document.createElement(""tr"");
                mediaRow.className = rowClass(media.action);
                mediaRow.innerHTML = `
                    <td style=""border");
                WriteLiteral(@":1px solid #ddd; padding:6px; font-weight:bold;"">Media</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${media.contentId}</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${actionLabel(media.action)}</td>
                    <td style=""border:1px solid #ddd; padding:6px;"">${media.message}</td>
                `;
                tbody.appendChild(mediaRow);
            });
        }

        function addSummary(result) {
            const summary = document.createElement(""div"");
            summary.style.marginTop = ""20px"";
            summary.style.padding = ""12px"";
            summary.style.borderRadius = ""6px"";

            const totalPages = result.pages?.length || 0;
            const totalBlocks = result.pages?.reduce((acc, p) => acc + (p.blocks?.length || 0), 0) || 0;
            const totalMedia = result.media?.length || 0;

            if (result.ok) {
                summary.style.background = ""#d4edda"";
                summary.style.color =");
                WriteLiteral(@" ""#155724"";
                summary.innerHTML = `
                    ✅ <strong>Master Language Switch Completed</strong><br/>
                    <strong>Pages:</strong> ${totalPages} processed<br/>
                    <strong>Blocks:</strong> ${totalBlocks} processed<br/>
                    <strong>Media:</strong> ${totalMedia} processed<br/><br/>
                    Switched: ${result.switched}, Converted: ${result.converted},
                    Skipped: ${result.skipped}, Failed: ${result.failed}
                `;
            } else {
                summary.style.background = ""#f8d7da"";
                summary.style.color = ""#721c24"";
                summary.innerHTML = `
                    ❌ <strong>Switch Failed</strong><br/>
                    <strong>Pages:</strong> ${totalPages} processed<br/>
                    <strong>Blocks:</strong> ${totalBlocks} processed<br/>
                    <strong>Media:</strong> ${totalMedia} processed<br/><br/>
                    Switched: ${re");
                WriteLiteral(@"sult.switched}, Converted: ${result.converted},
                    Skipped: ${result.skipped}, Failed: ${result.failed}
                `;
            }

            resultDiv.appendChild(summary);
        }

        // Hook up content-tree
        document.getElementById(""content-tree"").addEventListener(""onNodeSelected"", (event) => {
            rootContentId = parseContentId(event?.detail?.contentLink ?? event?.detail);
        });

        function parseContentId(val) {
            if (val == null) return null;
            if (typeof val === ""number"") return val;
            if (typeof val === ""object"") {
                if (typeof val.id === ""number"") return val.id;
                if (val.contentLink && typeof val.contentLink.id === ""number"") return val.contentLink.id;
                if (typeof val.contentLink === ""string"") val = val.contentLink;
            }
            if (typeof val === ""string"") {
                const m = val.match(/\d+/);
                if (m) return pars");
                WriteLiteral(@"eInt(m[0], 10);
            }
            return null;
        }

        // Hook up button
        document.getElementById(""change-language"").addEventListener(""onClick"", () => {
            const data = {
                rootContentId: rootContentId,
                targetCulture: document.getElementById(""select-target-culture"").value,
                processChildren: document.getElementById(""chk-process-children"").checked
            };

            // Clear previous results
            resultDiv.innerHTML = """";
            table = null;

            // Show feedback
            showOverlay();
            resultDiv.innerHTML = ""<em>Processing…</em>"";

            fetch(""/MasterLanguageSwitcher/Switch"", {
                method: ""POST"",
                headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify(data),
            })
            .then(async (response) => {
                const payload = await response.json();
                if (!response");
                WriteLiteral(@".ok) throw payload;
                return payload.result || payload; // ✅ unwrap ""result""
            })
            .then((payload) => {
                hideOverlay();
                resultDiv.innerHTML = """"; // clear ""Processing…""

                (payload.pages || []).forEach(page => addPageWithBlocks(page));
                if (payload.media && payload.media.length > 0) {
                    addMedia(payload.media);
                }

                addSummary(payload);
            })
            .catch((error) => {
                hideOverlay();
                resultDiv.innerHTML = `
                    <div style=""background:#f8d7da;color:#721c24;padding:12px;border-radius:6px;"">
                        ❌ ERROR<br/>${error.message || JSON.stringify(error)}
                    </div>`;
            });
        });
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IAntiforgery Antiforgery { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<MasterLanguageSwitcher.ViewModels.MasterLanguageSwitcherViewModels> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
