/*
 * Holds the admin form state for one smart campaign: its sending, scheduling, GDPR, filter and
 * attachment settings, each localized version, a nested search model, and the data for building
 * requirement groups. Most settings that use a dropdown come in pairs: a selected value property
 * and an Available list of SelectListItem options for the view to render. The constructor creates
 * every collection, so views and model binding start from empty lists rather than null. Only the
 * product-condition list gets fixed entries here; the other option lists start empty.
 * ClearMessageDays starts at 60.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Models
{
    #region SmartCampaignModel

    /// <summary>
    /// Represents smartcampaign model
    /// </summary>
    public partial record SmartCampaignModel : BaseNopEntityModel, IAclSupportedModel, ILocalizedModel<SmartCampaignLocalizedModel>
    {
        #region Ctor

        /// <summary>
        /// Every collection property gets a fresh instance here, so each model has its own lists
        /// and a view can enumerate any of them without a null check.
        /// </summary>
        public SmartCampaignModel()
        {
            // Locales holds one SmartCampaignLocalizedModel per language, as ILocalizedModel
            // expects; it is empty until entries are added.
            Locales = new List<SmartCampaignLocalizedModel>();
            AvailableSmartCampaignTypes = new List<SelectListItem>();
            AvailableTypeReports = new List<SelectListItem>();
            AvailableStores = new List<SelectListItem>();
            AvailableEmailAccounts = new List<SelectListItem>();
            AvailableSendViaIntervalTypes = new List<SelectListItem>();
            AvailableGdprConsents = new List<SelectListItem>();
            AvailableGdprConsentModes = new List<SelectListItem>();

            // This is the only option list filled with fixed entries; the other Available lists
            // are left empty.
            AvailableFiltersConditionBetweenProducts = new List<SelectListItem>();
            // Text and Value are the same, so a choice from this list posts back into
            // FiltersConditionBetweenProducts as exactly "OR" or "AND".
            AvailableFiltersConditionBetweenProducts.Add(new SelectListItem { Text = "OR", Value = "OR" });
            AvailableFiltersConditionBetweenProducts.Add(new SelectListItem { Text = "AND", Value = "AND" });

            // An empty SelectedCustomerRoleIds means no customer role has been picked in the
            // multi-select.
            SelectedCustomerRoleIds = new List<int>();
            AvailableCustomerRoles = new List<SelectListItem>();

            // A new model shows 60 in the form; a posted form value replaces it during binding.
            ClearMessageDays = 60;

            AvailableRequirements = new List<SelectListItem>();
            AvailableRequirementGroups = new List<SelectListItem>();

            // Target-typed new builds the nested SmartCampaignSearchModel, so it is never null on
            // a new instance.
            SmartCampaignSearchModel = new();
        }

        #endregion

        #region Properties

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.IsActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// StoreId holds the Value chosen from AvailableStores. StoreName shares its label and
        /// carries only a display value.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.Store")]
        public int StoreId { get; set; }
        public IList<SelectListItem> AvailableStores { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.Store")]
        public string StoreName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.Bcc")]
        public string Bcc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.DontSendToBcc")]
        public bool DontSendToBcc { get; set; }

        /// <summary>
        /// Being nullable, a blank field stays null instead of becoming zero; the DecimalNullable
        /// editor allows that blank.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.MinimumAmountForBcc")]
        [UIHint("DecimalNullable")]
        public decimal? MinimumAmountForBcc { get; set; }

        /// <summary>
        /// Name, Subject, Body, CreatedOn, AllowedTokens and TestEmail reuse the platform's
        /// standard campaign resource keys instead of plugin-specific ones.
        /// </summary>
        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.Name")]
        public string Name { get; set; }

        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.Subject")]
        public string Subject { get; set; }

        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.Body")]
        public string Body { get; set; }

        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.AllowedTokens")]
        public string AllowedTokens { get; set; }

        /// <summary>
        /// OrderAllowedTokens has no display-name attribute, so no localized label is tied to it.
        /// </summary>
        public string OrderAllowedTokens { get; set; }

        [NopResourceDisplayName("Admin.Promotions.Campaigns.Fields.TestEmail")]
        public string TestEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.ManualEmailList")]
        public string ManualEmailList { get; set; }

        /// <summary>
        /// EmailAccountId takes its value from the entry picked in AvailableEmailAccounts.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.EmailAccount")]
        public int EmailAccountId { get; set; }
        public IList<SelectListItem> AvailableEmailAccounts { get; set; }

        /// <summary>
        /// SmartCampaignTypeId is the numeric choice from AvailableSmartCampaignTypes;
        /// SmartCampaignTypeName below shares its label for display.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.SmartCampaignType")]
        public int SmartCampaignTypeId { get; set; }
        public IList<SelectListItem> AvailableSmartCampaignTypes { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.SmartCampaignType")]
        public string SmartCampaignTypeName { get; set; }

        /// <summary>
        /// StartDateTime and EndDateTime are nullable, so either may be left empty in the
        /// DateTimeNullable editor.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.StartDateTime")]
        [UIHint("DateTimeNullable")]
        public DateTime? StartDateTime { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.EndDateTime")]
        [UIHint("DateTimeNullable")]
        public DateTime? EndDateTime { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.OnlySubscriber")]
        public bool OnlySubscriber { get; set; }

        /// <summary>
        /// RequiredGdprConsentId and GdprConsentModeId each pair with their own option list below.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.RequiredGdprConsentId")]
        public int RequiredGdprConsentId { get; set; }
        public IList<SelectListItem> AvailableGdprConsents { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.GdprConsentModeId")]
        public int GdprConsentModeId { get; set; }
        public IList<SelectListItem> AvailableGdprConsentModes { get; set; }

        /// <summary>
        /// These three GDPR flags carry no display attribute and have no option list.
        /// </summary>
        public bool GdprEnabled { get; set; }
        public bool RespectGdprConsent { get; set; }
        public bool RequiredGdprConsentIsMissing { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.SendOneEmail")]
        public bool SendOneEmail { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.ForAllProduct")]
        public bool ForAllProduct { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.CustomerViewedTypeId")]
        public int CustomerViewedTypeId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.ForExistingOrders")]
        public bool ForExistingOrders { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.SendViaInterval")]
        public int SendViaInterval { get; set; }

        /// <summary>
        /// SendViaIntervalTypeId has no label of its own; it pairs with
        /// AvailableSendViaIntervalTypes and sets the unit for the count in SendViaInterval.
        /// </summary>
        public int SendViaIntervalTypeId { get; set; }
        public IList<SelectListItem> AvailableSendViaIntervalTypes { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.DaysBeforeBirthday")]
        public int DaysBeforeBirthday { get; set; }

        /// <summary>
        /// The string posted here is matched against the Values in
        /// AvailableFiltersConditionBetweenProducts.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.FiltersConditionBetweenProducts")]
        public string FiltersConditionBetweenProducts { get; set; }
        public IList<SelectListItem> AvailableFiltersConditionBetweenProducts { get; set; }

        /// <summary>
        /// TypeReport is a string, not an id, so it holds the Value of the entry picked from
        /// AvailableTypeReports.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.TypeReport")]
        public string TypeReport { get; set; }
        public IList<SelectListItem> AvailableTypeReports { get; set; }

        /// <summary>
        /// DontSendBeforeDate is nullable, so it can stay unset.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.DontSendBeforeDate")]
        [UIHint("DateTimeNullable")]
        public DateTime? DontSendBeforeDate { get; set; }

        /// <summary>
        /// HasAttachedDownload is a separate flag from AttachedDownloadId, which the Download
        /// editor fills.
        /// </summary>
        public bool HasAttachedDownload { get; set; }

        [NopResourceDisplayName("Admin.ContentManagement.MessageTemplates.Fields.AttachedDownload")]
        [UIHint("Download")]
        public int AttachedDownloadId { get; set; }

        /// <summary>
        /// The MultiSelect editor binds any number of role ids into this list, with options taken
        /// from AvailableCustomerRoles.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.AclCustomerRoles")]
        [UIHint("MultiSelect")]
        public IList<int> SelectedCustomerRoleIds { get; set; }

        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Fields.ClearMessageDays")]
        public int ClearMessageDays { get; set; }

        #endregion

        #region Localization Properties

        public IList<SmartCampaignLocalizedModel> Locales { get; set; }

        #endregion

        #region SmartCampaignListModel

        /// <summary>
        /// The nested search model travels with the campaign so a list view can render inside the
        /// edit page.
        /// </summary>
        public SmartCampaignSearchModel SmartCampaignSearchModel { get; set; }

        #endregion

        #region Message

        /// <summary>
        /// AddRequirement holds the Value chosen from AvailableRequirements as a string.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.PaymentRequirementType")]
        public string AddRequirement { get; set; }
        public IList<SelectListItem> AvailableRequirements { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.GroupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// RequirementGroupId is picked from AvailableRequirementGroups; GroupName holds a group
        /// name as free text.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.SmartCampaigns.Requirements.RequirementGroup")]
        public int RequirementGroupId { get; set; }
        public IList<SelectListItem> AvailableRequirementGroups { get; set; }

        #endregion

        #region Nested Classes

        public partial record RequirementMetaInfo : BaseNopModel
        {
            #region Properties

            /// <summary>
            /// RequirementMetaInfo describes one node of a requirement tree. ChildRequirements
            /// starts empty, so code that walks the tree can recurse without null checks.
            /// </summary>
            public RequirementMetaInfo()
            {
                ChildRequirements = new List<RequirementMetaInfo>();
            }

            public int RequirementId { get; set; }

            public string RequirementName { get; set; }

            public string ConfigurationUrl { get; set; }

            public int InteractionTypeId { get; set; }

            /// <summary>
            /// ParentId is nullable, so a node may have no parent.
            /// </summary>
            public int? ParentId { get; set; }

            /// <summary>
            /// Unlike the other option properties, AvailableInteractionTypes is a SelectList rather
            /// than an IList of SelectListItem.
            /// </summary>
            public SelectList AvailableInteractionTypes { get; set; }

            public bool IsGroup { get; set; }

            /// <summary>
            /// IsGroup and IsLastInGroup are display flags for where a node sits among its
            /// siblings.
            /// </summary>
            public bool IsLastInGroup { get; set; }

            public IList<RequirementMetaInfo> ChildRequirements { get; set; }

            #endregion
        }

        #endregion
    }

    #endregion
}
