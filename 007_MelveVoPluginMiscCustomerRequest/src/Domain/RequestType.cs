using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using System;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    public class RequestType : BaseEntity, ILocalizedEntity, IStoreMappingSupported, IAclSupported
    {
        public DateTime? DatenStartUtc { get; set; }
        public DateTime? DatenEndUtc { get; set; }
        public string Name { get; set; }

        public bool EmailAddressRequired { get; set; }
        public bool EmailAddressEnabled { get; set; }
        public bool PhoneRequired { get; set; }
        public bool PhoneEnabled { get; set; }
        public bool NameRequired { get; set; }
        public bool NameEnabled { get; set; }


        public bool CountryRequired { get; set; }
        public bool CountryEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the state selector is enabled
        /// </summary>
        public bool StateProvinceEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the state is required
        /// </summary>
        public bool StateProvinceRequired { get; set; }



        public bool ShowProductNameInEmailSubject { get; set; }
        public bool ForAllProduct { get; set; }


        public string ButtonCaption { get; set; }
        public string PageTitle { get; set; }
        public string Description { get; set; }
        public string ThankYouMessage { get; set; }
        public string ButtonSendCaption { get; set; }

        /// <summary>
        /// Gets or sets a value of the widget zones.
        /// </summary>
        public string Widget { get; set; }


        /// <summary>
        /// Gets or sets the Css Class of the button
        /// </summary>
        public string CssClass { get; set; }


        /// <summary>
        /// Gets or sets the flag show as popup window
        /// </summary>
        public bool IsPopupWindow { get; set; }


        /// <summary>
        /// Gets or sets the display order
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the request type is published
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether entity has been deleted
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Gets or sets the admin comment
        /// </summary>
        public string AdminComment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is subject to ACL
        /// </summary>
        public bool SubjectToAcl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is limited/restricted to certain stores
        /// </summary>
        public bool LimitedToStores { get; set; }

        /// <summary>
        /// Gets or sets the date and time of instance creation
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }




        public bool NotifyCustomer { get; set; }
        public bool NotifyStoreOwner { get; set; }
        public bool NotifyVendor { get; set; }
        public bool SendResponseToStoreOwner { get; set; }
        public int EmailAccountId { get; set; }
        public bool DisplayCaptcha { get; set; }
    }
}
