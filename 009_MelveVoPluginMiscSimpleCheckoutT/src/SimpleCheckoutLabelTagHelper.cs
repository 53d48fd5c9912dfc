/*
 * Renders a `simplecheckout-label` element as a `label` whose content is the label markup that the
 * MVC HTML generator builds for the bound model expression. `Process` turns the self-closing tag
 * into a label with start and end tags. It puts a required-field CSS class in front of any class
 * the element already has. It then appends, in this order, an optional localized hint and an
 * optional HTML postfix. The hint text is looked up through the localization service in the
 * current working language.
 */
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Net;
using Nop.Services.Localization;
using Nop.Core;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.SimpleCheckout.TagHelpers
{
    /// <summary>
    /// simplecheckout-label tag helper
    /// </summary>
    [HtmlTargetElement("simplecheckout-label", Attributes = ForAttributeName, TagStructure = TagStructure.WithoutEndTag)]
    public class SimpleCheckoutLabelTagHelper : TagHelper
    {
        /// <summary>
        /// The tag helper only matches elements that carry this attribute, so `For` is bound
        /// whenever `Process` runs.
        /// </summary>
        private const string ForAttributeName = "asp-for";
        private const string DisplayHintAttributeName = "asp-display-hint";
        /// <summary>
        /// The postfix value is appended as HTML rather than text, so entities such as the default
        /// `&amp;nbsp;` render as characters.
        /// </summary>
        private const string PostfixAttributeName = "asp-postfix";

        private readonly IWorkContext _workContext;
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// Gets the <see cref="IHtmlGenerator" /> used to generate the <see cref="TagHelper"/>'s output.
        /// </summary>
        protected IHtmlGenerator Generator { get; set; }

        /// <summary>An expression to be evaluated against the current model.</summary>
        [HtmlAttributeName(ForAttributeName)]
        public ModelExpression For { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Rendering.ViewContext"/> for the current request.
        /// </summary>
        [HtmlAttributeNotBound]
        [ViewContext]
        public ViewContext ViewContext { get; set; }

        /// <summary>
        /// An hint to display if any was provided
        /// </summary>
        [HtmlAttributeName(DisplayHintAttributeName)]
        public bool DisplayHint { get; set; } = true;

        /// <summary>
        /// An postfix implemented after element content
        /// </summary>
        [HtmlAttributeName(PostfixAttributeName)]
        public string PostFix { get; set; } = "&nbsp;";

        /// <summary>
        /// Creates a new <see cref="SimpleCheckoutLabelTagHelper"/>.
        /// </summary>
        /// <param name="generator">The <see cref="IHtmlGenerator" />.</param>
        /// <param name="workContext">The work context.</param>
        /// <param name="localizationService">The localization service.</param>
        public SimpleCheckoutLabelTagHelper(IHtmlGenerator generator, IWorkContext workContext, ILocalizationService localizationService)
        {
            this.Generator = generator;
            this._workContext = workContext;
            this._localizationService = localizationService;
        }

        /// <inheritdoc />
        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
            // Passing a null `labelText` lets the generator take the label text from the
            // expression's metadata.
            var tagBuilder = Generator.GenerateLabel(ViewContext,
                                                  For.ModelExplorer,
                                                  For.Name,
                                                  labelText: null,
                                                  htmlAttributes: new { });
            // When the generator returns null, the output is left exactly as written and no hint
            // or postfix is added.
            if (tagBuilder != null)
            {
                output.TagName = "label";
                output.TagMode = TagMode.StartTagAndEndTag;

                // The required-field class always comes first; for example, `class="wide"` becomes
                // `"zendatra-checkout-required_field wide"`, while an element with no class gets
                // the required-field class alone.
                var cssClass = output.Attributes.ContainsName("class") ? String.Format("zendatra-checkout-required_field {0}", output.Attributes["class"].Value) : "zendatra-checkout-required_field";
                output.Attributes.SetAttribute("class", cssClass);

                output.Content.SetHtmlContent(tagBuilder);

                //Make hint display
                if (For.Metadata.AdditionalValues.TryGetValue("DisplayHintAttribute", out var displayHint))
                {
                    // A hint is shown only when the metadata holds a
                    // `NopResourceDisplayNameAttribute` under this key and `asp-display-hint` has
                    // not been set to false.
                    if (displayHint is NopResourceDisplayNameAttribute resourceDisplayName && DisplayHint)
                    {
                        var langId = _workContext.WorkingLanguage.Id;

                        // The hint resource key is the display-name key with `.Hint` added, so a
                        // key of `Foo.Bar` looks up `Foo.Bar.Hint`.
                        var hint = _localizationService.GetResource(resourceDisplayName.ResourceKey + ".Hint", langId, false, displayIfNothingFound: true);
                        if (!string.IsNullOrEmpty(hint))
                        {
                            // The hint is HTML-encoded before it is wrapped in the `font` element,
                            // so any markup in the resource text is shown literally.
                            var encodedHint = $"<font class=\"zendatra-checkout-required_field-hint\">" + WebUtility.HtmlEncode(hint) + "</font>";
                            output.Content.AppendHtml(encodedHint);
                        }

                    }
                }

                //Postfix employing
                if (!string.IsNullOrWhiteSpace(PostFix))
                {
                    output.Content.AppendHtml(PostFix);
                }

            }
        }
    }
}
