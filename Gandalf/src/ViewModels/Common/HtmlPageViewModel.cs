/*
 * Shows a page with a header, a footer and a single HTML message whose markup is decoded from the
 * given string resource at construction. Initialize builds the header and footer through
 * overridable factory methods, decodes the content, optionally wraps it in a font tag and stores
 * it. CreateItems later places that content below a thin divider. MapURL is a static helper that
 * rewrites link targets using a JSON table loaded from an embedded resource on first use.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System;

using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Plugin.DeviceInfo;
using Gandalf.Classes;
using Resources;
using Newtonsoft.Json;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ROS.Common;

namespace Gandalf.ViewModels.Common
{
    public class HtmlPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// Loaded on the first MapURL call and then shared by all callers; it stays null while the
        /// embedded resource is not found, and loading is tried again on the next call.
        /// </summary>
        private static Dictionary<string, string> UrlMapper;

        private StringsIds htmlContent;

        protected override ObservableCollection<PageElementViewModel> Elements
        {
            get
            {
                return PageElements;
            }
        }

        public HtmlPageViewModel(StringsIds headerTitle, StringsIds html64, bool shouldEmbedFontSpecifier = false,bool showFooter=false)
        {
            // Initialize calls virtual methods, so overrides of CreateHeader, CreateFooter and
            // GenerateHtmlContent run before a subclass constructor body has run.
            Initialize(headerTitle, html64,showFooter, shouldEmbedFontSpecifier);
        }

        public void Initialize(StringsIds headerTitle, StringsIds html64,bool showFooter, bool shouldEmbedFontSpecifier)
        {
            Header = CreateHeader(headerTitle);
            Footer = CreateFooter();
            Footer.ShowView = showFooter;

            var htmlValue = GenerateHtmlContent(html64.Text);
            if (shouldEmbedFontSpecifier)
            {
                var font = CommonConfig.FontName;
                // With a font name of X, the result is <font face="X">decoded markup</font>.
                htmlValue = "<font face=\"" + font + "\">" + htmlValue + "</font>";
            }
            // The decoded markup keeps the UI test id of the source string.
            htmlContent = new StringsIds(html64.UITestID, htmlValue);
        }

        public static string MapURL(string url)
        {
            if (UrlMapper == null)
            {
                var assembly = typeof(Strings).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("Resources.rewriteurl.json");
                if (stream != null)
                {
                    var jsonString = new StreamReader(stream).ReadToEnd();
                    UrlMapper = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
                }
            }

            if (url.StartsWith("file:///", StringComparison.Ordinal))
            {
                url = url.Replace("file:///", "");
            }

            string urlMatch;
            if (UrlMapper.TryGetValue(url, out urlMatch))
            {
                url = urlMatch;
            }

            Uri uriResult;
            bool result = Uri.TryCreate(url, UriKind.Absolute, out uriResult)
                && (uriResult.Scheme == "http" || uriResult.Scheme == "https");
            if (!result) url = "http://" + url;

            return url;
        }

        protected virtual string GenerateHtmlContent(string html64)
        {
            return html64.DecodeFrom64();
        }

        protected virtual WizardStatusViewModel CreateHeader(StringsIds title)
        {
            var headerViewModel = WizardStatusViewModelFactory.Create(0, "progress_1", true);
            // The header is hidden but still carries the title and a back button bound to this
            // page.
            headerViewModel.ShowView = false;
            headerViewModel.ColorStyle = ColorStyles.Light;
            headerViewModel.Title.Text = title;
            headerViewModel.Title.FontStyle = SharedThemeManager.LightTheme.FontStyles.Title;
            headerViewModel.AddBackButton(this);

            return headerViewModel;
        }

        protected virtual FooterViewModel CreateFooter()
        {
            var footerViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Light);

            return footerViewModel;
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {

            var pageElements = new List<PageElementViewModel>();
            // A divider 10 units high in the message background color sits above the HTML message.
            // The array is returned synchronously through Task.FromResult.
            pageElements.Add(new DividerPageElementViewModel { Height = 10, IndentationLevel = -1, BackgroundColor = RosStylingHelper.MessageBackgroundColor });
          
            pageElements.Add(HtmlMessagePageElementViewModel.CreateDefaultWithText(null, htmlContent));

            return Task.FromResult(pageElements.ToArray());
        }
    }
}
