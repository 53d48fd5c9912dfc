/*
 * Declares the admin contract for preparing request type models and the data linked to them:
 * products, categories, manufacturers, attributes with their values, and conditions. Each list
 * method takes its matching search model and returns a list model. Single-item methods take an
 * existing model plus the domain entity. Tab content has its own search model, and an overload of
 * the request type list accepts that model.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.CustomerRequests.Areas.Admin.Models;
using MelveVo.Plugin.Misc.CustomerRequests.Domain;

namespace MelveVo.Plugin.Misc.CustomerRequests.Factories.Areas.Admin.Models;

public interface IRequestTypeModelFactory
{
    Task<RequestTypeSearchModel> PrepareRequestTypeSearchModelAsync(RequestTypeSearchModel searchModel);

    Task<RequestTypeListModel> PrepareRequestTypeListModelAsync(RequestTypeSearchModel searchModel);

    Task<RequestTypeModel> PrepareRequestTypeModelAsync(RequestTypeModel model, RequestType requestType, bool excludeProperties);

    Task<RequestTypeProductListModel> PrepareRequestTypeProductListModelAsync(RequestTypeProductSearchModel searchModel);

    Task<RequestTypeCategoryListModel> PrepareRequestTypeCategoryListModelAsync(RequestTypeCategorySearchModel searchModel);

    Task<RequestTypeManufacturerListModel> PrepareRequestTypeManufacturerListModelAsync(RequestTypeManufacturerSearchModel searchModel);

    Task<RequestTypeAttributeListModel> PrepareRequestTypeAttributeListModelAsync(RequestTypeAttributeSearchModel searchModel);

    Task<RequestTypeAttributeModel> PrepareRequestTypeAttributeModelAsync(RequestTypeAttributeModel model, RequestTypeAttribute requestTypeAttribute, bool excludeProperties);

    Task<RequestTypeAttributeValueListModel> PrepareRequestTypeAttributeValueListModelAsync(RequestTypeAttributeValueSearchModel searchModel);

    Task<RequestTypeAttributeValueModel> PrepareRequestTypeAttributeValueModelAsync(RequestTypeAttributeValueModel model, RequestTypeAttributeValue requestTypeAttributeValue, bool excludeProperties);

    Task<RequestTypeConditionListModel> PrepareRequestTypeConditionListModelAsync(RequestTypeConditionSearchModel searchModel);

    /// <summary>
    /// Unlike the other single-entity methods here, the condition pop-up takes no excludeProperties
    /// flag, only the model and the condition.
    /// </summary>
    Task<RequestTypeConditionPopUpModel> PrepareRequestTypeConditionPopUpModelAsync(RequestTypeConditionPopUpModel model, RequestTypeCondition requestTypeCondition);

    Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);

    /// <summary>
    /// This overload accepts the tab content search model, so both search models produce the same
    /// RequestTypeListModel type.
    /// </summary>
    Task<RequestTypeListModel> PrepareRequestTypeListModelAsync(TabContentSearchModel searchModel);
}
