/*
 * A view model for a customer request form about one product. It carries the page and button
 * texts, the captcha flag, and the product's name, picture, rental dates and attributes. It also
 * holds the customer contact fields, each paired with enabled and required flags, and the
 * request-type attributes with their selectable values. After a send, it holds the outcome. The
 * constructors give every list property an empty list, so views and callers can enumerate or add
 * without null checks. Success is derived only from Warnings and is independent of
 * SuccessfullySent.
 */
using FluentValidation;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace MelveVo.Plugin.Misc.CustomerRequests.Models
{
	/// <summary>
	/// Represents a product contact us model
	/// </summary>
	public partial record CustomerRequestModel : BaseNopModel
	{
		#region Nested classes
		public partial record RequestTypeAttributeModel : BaseNopEntityModel
		{
			#region Ctor

			/// <summary>
			/// Both lists start empty, so an attribute with no values or no extension limits still
			/// enumerates safely.
			/// </summary>
			public RequestTypeAttributeModel()
			{
				AllowedFileExtensions = new List<string>();
				Values = new List<RequestTypeAttributeValueModel>();
			}

			#endregion

			#region Properties

			public string Name { get; set; }

            public string DefaultValue { get; set; }

			public bool IsRequired { get; set; }

			/// <summary>
			/// Day, month and year are held as separate nullable parts, and null means that part
			/// has no value.
			/// </summary>
			public int? SelectedDay { get; set; }

			public int? SelectedMonth { get; set; }

			public int? SelectedYear { get; set; }

			public IList<string> AllowedFileExtensions { get; set; }

			public AttributeControlType AttributeControlType { get; set; }

			public IList<RequestTypeAttributeValueModel> Values { get; set; }

			#endregion
		}
		public partial record RequestTypeAttributeValueModel : BaseNopEntityModel
		{
			#region Properties

			public string Name { get; set; }

			public string ColorSquaresRgb { get; set; }

			public bool IsPreSelected { get; set; }

			#endregion
		}
		#endregion

		#region Ctor
		public CustomerRequestModel()
		{
			ProductAttributes = new List<ProductDetailsModel.ProductAttributeModel>();
            AvailableCountries = new List<SelectListItem>();
            AvailableStates = new List<SelectListItem>();
            RequestTypeAttributes = new List<RequestTypeAttributeModel>();
			Warnings = new List<string>();
		}
		#endregion

		#region Properties

		public int Id { get; set; }
        public string ButtonCaption { get; set; }
        public string PageTitle { get; set; }
		public string Description { get; set; }
        public string ThankYouMessage { get; set; }
        public string ButtonSendCaption { get; set; }
		public bool IsPopupWindow { get; set; }
        public bool DisplayCaptcha { get; set; }

        #region Product
        public int ProductId { get; set; }
		public string Sku { get; set; }
		public string ProductName { get; set; }
		public string ProductSeName { get; set; }
        /// <summary>
        /// Reuses the product attribute model from the catalog product details page, not the
        /// request-type attribute model declared above.
        /// </summary>
        public IList<ProductDetailsModel.ProductAttributeModel> ProductAttributes { get; set; }
		public bool IsRental { get; set; }
		public DateTime? RentalStartDate { get; set; }
		public DateTime? RentalEndDate { get; set; }
		public string ShortDescription { get; set; }
		public PictureModel DefaultPictureModel { get; set; }
        #endregion

        #region Customer
        [NopResourceDisplayName("MelveVo.Plugin.Misc.CustomerRequests.CustomerData.EmailAddress")]
		public string EmailAddress { get; set; }
		/// <summary>
		/// Each contact field (email, phone, name, country, state) has its own Required and Enabled
		/// flag pair.
		/// </summary>
		public bool EmailAddressRequired { get; set; }
		public bool EmailAddressEnabled { get; set; }

		[NopResourceDisplayName("MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Phone")]
		public string Phone { get; set; }
        public bool PhoneRequired { get; set; }
        public bool PhoneEnabled { get; set; }

		[NopResourceDisplayName("MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Name")]
		public string Name { get; set; }
        public bool NameRequired { get; set; }
        public bool NameEnabled { get; set; }

        public bool CountryEnabled { get; set; }
        public bool CountryRequired { get; set; }
        
        [NopResourceDisplayName("MelveVo.Plugin.Misc.CustomerRequests.CustomerData.Country")]
		public int CountryId { get; set; }
        public IList<SelectListItem> AvailableCountries { get; set; }


        public bool StateProvinceEnabled { get; set; }
        public bool StateProvinceRequired { get; set; }

		[NopResourceDisplayName("Account.Fields.StateProvince")]
        public int StateProvinceId { get; set; }
        public IList<SelectListItem> AvailableStates { get; set; }
        #endregion

        #region Request
        /// <summary>
        /// Holds the request-type attributes built with the nested models, one entry per attribute
        /// together with its values.
        /// </summary>
        public IList<RequestTypeAttributeModel> RequestTypeAttributes { get; set; }
        #endregion

        #region Result
        public bool SuccessfullySent { get; set; }
		public string Result { get; set; }
        public bool IsRegisted { get; set; }
        public IList<string> Warnings { get; set; }
        /// <summary>
        /// True exactly when Warnings is empty. For example, one warning gives false even if
        /// SuccessfullySent is true. Warnings must stay non-null, or reading this throws a
        /// NullReferenceException.
        /// </summary>
        public bool Success => Warnings.Count == 0;
		#endregion

		#endregion
	}
}
