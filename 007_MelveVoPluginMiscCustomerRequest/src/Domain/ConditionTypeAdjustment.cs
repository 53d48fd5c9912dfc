/*
 * Condition target kinds; ProductAttribute and SpecificationAttribute reuse the values 1 and 2, so
 * a stored number cannot tell the paired names apart.
 */
namespace MelveVo.Plugin.Misc.CustomerRequests.Domain;

public enum ConditionTypeAdjustment
{
	None = 0,
	Product = 1,
	ProductSpecification = 2,
	ProductAttribute = Product,
	SpecificationAttribute = ProductSpecification
}
