/*
 * Registers the button model as an EF Core query type using only the base configuration.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Models;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.CustomerRequests.Data
{
    public class CustomerRequestButtonModelMap : NopQueryTypeConfiguration<CustomerRequestButtonModel>
    {
    }
}
