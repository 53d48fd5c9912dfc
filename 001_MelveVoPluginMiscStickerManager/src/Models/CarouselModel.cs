using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Models;

/// <summary>
/// Represents a carousel model
/// </summary>
public record CarouselModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Gets or sets carousel name
    /// </summary>
    public string CarouselName { get; set; }

    /// <summary>
    /// Gets or sets custom product models 
    /// </summary>
    public IEnumerable<ProductOverviewModel> CustomProductModels { get; set; }

    #endregion
}
