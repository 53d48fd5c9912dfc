/*
 * Request statuses numbered in steps of 10, from Pending at 10 to Cancelled at 40.
 */
namespace MelveVo.Plugin.Misc.CustomerRequests.Domain;

public enum CustomerRequestStatus
{
	Pending = 10,
	Processing = 20,
	Complete = 30,
	Cancelled = 40
}
