// Host stand-in: customer entities, written from the parts' callers.
namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public Guid CustomerGuid { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public int CountryId { get; set; }
        public int StateProvinceId { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public int RegisteredInStoreId { get; set; }
        public int? LanguageId { get; set; }
        public int? CurrencyId { get; set; }
        public string CustomCustomerAttributesXML { get; set; }
        public int? BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        /// <summary>The customer's roles, loaded when read.</summary>
        public IList<CustomerRole> CustomerRoles
        {
            // Each read runs a new join over the mapping and role tables and returns a new list,
            // inactive roles included. nopCommerce's Customer builds this list from its role
            // mappings once and keeps it.
            get
            {
                var mappings = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Data.IRepository<CustomerCustomerRoleMapping>>();
                var roles = Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Data.IRepository<CustomerRole>>();
                return (from m in mappings.Table
                        join r in roles.Table on m.CustomerRoleId equals r.Id
                        where m.CustomerId == Id
                        select r).ToList();
            }
        }
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        public string SystemName { get; set; }
        public bool Active { get; set; }
    }

    public class CustomerCustomerRoleMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class RewardPointsHistory : BaseEntity
    {
        public int CustomerId { get; set; }
        public int StoreId { get; set; }
        public int Points { get; set; }
        public int? PointsBalance { get; set; }
        public string Message { get; set; }
        public int? ValidPoints { get; set; }
        public DateTime? EndDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public static class NopCustomerDefaults
    {
        public static string AdministratorsRoleName => "Administrators";
        public static string RegisteredRoleName => "Registered";
        public static string GuestsRoleName => "Guests";
        public static string LastContinueShoppingPageAttribute => "LastContinueShoppingPage";
        public static string AvatarPictureIdAttribute => "AvatarPictureId";
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    /// <summary>A value attached to an entity, such as the admin's chosen store scope.</summary>
    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}
