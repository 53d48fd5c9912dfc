// Host stand-in: the first start's sample data (one store, language, currency, the roles, the administrator and a small catalog with one order).
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;

namespace Nop.Services.Installation
{
    public static class InstallationService
    {
        /// <summary>A 1×1 PNG, the sample products' picture.</summary>
        private static readonly byte[] SamplePicture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        private static IRepository<T> Repository<T>() where T : BaseEntity => EngineContext.Current.Resolve<IRepository<T>>();

        private static async Task<T> InsertAsync<T>(T entity) where T : BaseEntity
        {
            await Repository<T>().InsertAsync(entity);
            return entity;
        }

        private static Task SlugAsync(BaseEntity entity, string slug) =>
            InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = entity.GetType().Name, Slug = slug, IsActive = true });

        public static async Task InstallDataAsync(string storeUrl)
        {
            if (Repository<Store>().Table.Any())
                return;

            var store = await InsertAsync(new Store { Name = "Your store name", Url = storeUrl, DisplayOrder = 1 });
            var language = await InsertAsync(new Language { Name = "English", LanguageCulture = "en-US", Published = true, DisplayOrder = 1 });
            foreach (var (name, value) in HostLocaleResources.Values)
                await InsertAsync(new LocaleStringResource { LanguageId = language.Id, ResourceName = name, ResourceValue = value });
            var currency = await InsertAsync(new Currency
            {
                Name = "US Dollar", CurrencyCode = "USD", Rate = 1, DisplayLocale = "en-US", Published = true, DisplayOrder = 1
            });
            await EngineContext.Current.Resolve<ISettingService>().SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = currency.Id });
            var emailAccount = await InsertAsync(new Nop.Core.Domain.Messages.EmailAccount { Email = "test@mail.com", DisplayName = "Store name" });
            await EngineContext.Current.Resolve<ISettingService>().SaveSettingAsync(new Nop.Core.Domain.Messages.EmailAccountSettings { DefaultEmailAccountId = emailAccount.Id });

            var roles = new List<CustomerRole>();
            foreach (var name in new[] { NopCustomerDefaults.AdministratorsRoleName, NopCustomerDefaults.RegisteredRoleName, NopCustomerDefaults.GuestsRoleName })
                roles.Add(await InsertAsync(new CustomerRole { Name = name, SystemName = name, Active = true }));
            // The administrator gets no password in this stub, whereas nopCommerce's installation
            // also stores a password for the admin account.
            var admin = await InsertAsync(new Customer
            {
                CustomerGuid = Guid.NewGuid(), Email = "admin@yourstore.com", Username = "admin@yourstore.com",
                FirstName = "John", LastName = "Smith", Active = true, CreatedOnUtc = DateTime.UtcNow
            });
            foreach (var role in roles.Take(2))
                await InsertAsync(new CustomerCustomerRoleMapping { CustomerId = admin.Id, CustomerRoleId = role.Id });

            var categoryPicture = await InsertAsync(new Picture { MimeType = "image/png", SeoFilename = "computers" });
            await InsertAsync(new PictureBinary { PictureId = categoryPicture.Id, BinaryData = SamplePicture });
            var computers = await InsertAsync(new Category { Name = "Computers", Description = "<p>Desktops and notebooks.</p>", MetaTitle = "Computers", MetaDescription = "Desktops and notebooks", PictureId = categoryPicture.Id, Published = true, DisplayOrder = 1 });
            var books = await InsertAsync(new Category { Name = "Books", Description = "<p>Novels and guides.</p>", Published = true, DisplayOrder = 2 });
            var apple = await InsertAsync(new Manufacturer { Name = "Apple", Description = "<p>Computers and phones.</p>", MetaTitle = "Apple", MetaDescription = "Computers and phones", Published = true, DisplayOrder = 1 });
            var hp = await InsertAsync(new Manufacturer { Name = "HP", Description = "<p>Notebooks.</p>", Published = true, DisplayOrder = 2 });
            await SlugAsync(computers, "computers");
            await SlugAsync(books, "books");
            await SlugAsync(apple, "apple");
            await SlugAsync(hp, "hp");

            var notebook = await InsertAsync(new Product { Name = "Notebook 14", ShortDescription = "A light 14-inch notebook.", FullDescription = "<p>A light notebook with a <b>14-inch</b> screen.</p>", Price = 1200m, ProductType = ProductType.SimpleProduct, ShowOnHomepage = true, Published = true, DisplayOrder = 1 });
            var novel = await InsertAsync(new Product { Name = "Summer Novel", ShortDescription = "A novel for the holidays.", FullDescription = "<p>A story by the sea.</p>", Price = 25m, ProductType = ProductType.SimpleProduct, ShowOnHomepage = true, Published = true, DisplayOrder = 2 });
            var phone = await InsertAsync(new Product { Name = "Smart Phone", ShortDescription = "A phone with a large screen.", FullDescription = "<p>A phone.</p>", Price = 650m, ProductType = ProductType.SimpleProduct, ShowOnHomepage = true, Published = true, DisplayOrder = 3 });
            await SlugAsync(notebook, "notebook-14");
            await SlugAsync(novel, "summer-novel");
            await SlugAsync(phone, "smart-phone");
            await InsertAsync(new ProductCategory { ProductId = notebook.Id, CategoryId = computers.Id, DisplayOrder = 1 });
            await InsertAsync(new ProductCategory { ProductId = phone.Id, CategoryId = computers.Id, DisplayOrder = 2 });
            await InsertAsync(new ProductCategory { ProductId = novel.Id, CategoryId = books.Id, DisplayOrder = 1 });
            await InsertAsync(new ProductManufacturer { ProductId = notebook.Id, ManufacturerId = hp.Id, DisplayOrder = 1 });
            await InsertAsync(new ProductManufacturer { ProductId = phone.Id, ManufacturerId = apple.Id, DisplayOrder = 1 });
            var picture = await InsertAsync(new Picture { MimeType = "image/png", SeoFilename = "notebook-14" });
            await InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = SamplePicture });
            await InsertAsync(new ProductPicture { ProductId = notebook.Id, PictureId = picture.Id, DisplayOrder = 1 });

            var order = await InsertAsync(new Order
            {
                OrderGuid = Guid.NewGuid(), StoreId = store.Id, CustomerId = admin.Id, PaymentStatus = PaymentStatus.Paid,
                CustomerTaxDisplayType = TaxDisplayType.ExcludingTax, CustomerCurrencyCode = currency.CurrencyCode, CurrencyRate = 1,
                OrderTotal = 1250m, CreatedOnUtc = DateTime.UtcNow
            });
            order.CustomOrderNumber = order.Id.ToString();
            await Repository<Order>().UpdateAsync(order);
            await InsertAsync(new OrderItem { OrderId = order.Id, ProductId = notebook.Id, Quantity = 1, UnitPriceInclTax = 1200m, UnitPriceExclTax = 1200m, PriceInclTax = 1200m, PriceExclTax = 1200m });
            await InsertAsync(new OrderItem { OrderId = order.Id, ProductId = novel.Id, Quantity = 2, UnitPriceInclTax = 25m, UnitPriceExclTax = 25m, PriceInclTax = 50m, PriceExclTax = 50m });
        }
    }
}
