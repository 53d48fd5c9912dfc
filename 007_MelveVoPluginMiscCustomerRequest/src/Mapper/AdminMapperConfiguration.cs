/*
 * Registers the AutoMapper maps between the plugin's entities and its admin models. Settings,
 * request types, attributes and attribute values map both ways; conditions map only from entity to
 * popup model. The attribute model's condition, value-search and locale parts are ignored, as is
 * the value model's locale part. On the way back, the attribute's control type and condition XML
 * are ignored, so mapping a model onto an existing entity leaves those two as they were.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.CustomerRequests.Mapper;

/// <summary>
/// Represents AutoMapper configuration for the plugin's admin models
/// </summary>
public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    public AdminMapperConfiguration()
    {
        CreateMap<CustomerRequestsSettings, CustomerRequestSettingsModel>();
        CreateMap<CustomerRequestSettingsModel, CustomerRequestsSettings>();

        CreateMap<RequestType, RequestTypeModel>();
        CreateMap<RequestTypeModel, RequestType>();

        CreateMap<RequestTypeAttribute, RequestTypeAttributeModel>()
            .ForMember(model => model.ConditionModel, options => options.Ignore())
            .ForMember(model => model.RequestTypeAttributeValueSearchModel, options => options.Ignore())
            .ForMember(model => model.Locales, options => options.Ignore());
        CreateMap<RequestTypeAttributeModel, RequestTypeAttribute>()
            .ForMember(entity => entity.AttributeControlType, options => options.Ignore())
            .ForMember(entity => entity.ConditionAttributeXml, options => options.Ignore());

        CreateMap<RequestTypeAttributeValue, RequestTypeAttributeValueModel>()
            .ForMember(model => model.Locales, options => options.Ignore());
        CreateMap<RequestTypeAttributeValueModel, RequestTypeAttributeValue>();

        CreateMap<RequestTypeCondition, RequestTypeConditionPopUpModel>();
    }

    public int Order => 0;
}
