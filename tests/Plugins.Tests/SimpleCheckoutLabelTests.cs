/*
 * Serves a test-only form through the host and checks that the label tag helper writes the
 * localized name, the hint and a required marker. Resources are inserted before the page is
 * requested.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Localization;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Plugins.Tests
{
    /// <summary>
    /// Email's key gets a value and hint in the test; Phone's gets none.
    /// </summary>
    public record LabelTestModel
    {
        [NopResourceDisplayName("Checkout.Fields.Email")]
        public string Email { get; set; }

        [NopResourceDisplayName("Checkout.Fields.Phone")]
        public string Phone { get; set; }
    }

    /// <summary>A checkout form of the tests' own, rendered by the host.</summary>
    public class LabelTestController : Controller
    {
        public IActionResult Index() => View("~/Views/LabelTest.cshtml", new LabelTestModel());
    }

    /// <summary>Part 009: the simplecheckout-label tag helper.</summary>
    public class SimpleCheckoutLabelTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a fresh host and file.
        /// </summary>
        private readonly ShopHost _host = new();

        public void Dispose() => _host.Dispose();

        [Fact]
        public async Task LabelShowsTheLocalizedNameHintAndPostfix()
        {
            // Single throws unless exactly one language exists.
            var language = _host.All<Language>().Single();
            _host.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = "Checkout.Fields.Email", ResourceValue = "E-mail" });
            _host.Insert(new LocaleStringResource { LanguageId = language.Id, ResourceName = "Checkout.Fields.Email.Hint", ResourceValue = "We send the receipt here" });

            var page = await _host.GetAsync("/LabelTest/Index");

            Assert.Contains("<label class=\"zendatra-checkout-required_field checkout-label\"><label for=\"Email\">E-mail</label>", page);
            Assert.Contains("<font class=\"zendatra-checkout-required_field-hint\">We send the receipt here</font>*</label>", page);
            // Phone has no resources, so only its shape and the &nbsp; ending are checked; "."
            // skips newlines.
            Assert.Matches("<label for=\"Phone\">[^<]*</label>.*&nbsp;</label>", page);
        }
    }
}
