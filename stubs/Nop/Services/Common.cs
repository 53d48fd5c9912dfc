// Host stand-in: addresses, directory, dates, GDPR, ACL, schedule tasks, tax, cart, attributes and cache events, written from the parts' callers.
using System.Linq.Expressions;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
        Task InsertAddressAsync(Address address);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository) => _addressRepository = addressRepository;

        public Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);

        public Task InsertAddressAsync(Address address) => _addressRepository.InsertAsync(address);
    }
}

namespace Nop.Services.Gdpr
{
    public interface IGdprService
    {
        Task<IList<GdprConsent>> GetAllConsentsAsync();
        Task<GdprConsent> GetConsentByIdAsync(int gdprConsentId);
        Task<bool?> IsConsentAcceptedAsync(int consentId, int customerId);
    }

    public class GdprService : IGdprService
    {
        private readonly IRepository<GdprConsent> _consentRepository;
        private readonly IRepository<GdprLog> _logRepository;

        public GdprService(IRepository<GdprConsent> consentRepository, IRepository<GdprLog> logRepository)
        {
            _consentRepository = consentRepository;
            _logRepository = logRepository;
        }

        public Task<IList<GdprConsent>> GetAllConsentsAsync() =>
            Task.FromResult<IList<GdprConsent>>(_consentRepository.Table.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList());

        public Task<GdprConsent> GetConsentByIdAsync(int gdprConsentId) => _consentRepository.GetByIdAsync(gdprConsentId);

        /// <summary>The customer's last answer: request type 1 is "agreed", 2 "disagreed"; null when never asked.</summary>
        public Task<bool?> IsConsentAcceptedAsync(int consentId, int customerId)
        {
            var last = _logRepository.Table.Where(l => l.ConsentId == consentId && l.CustomerId == customerId)
                .OrderByDescending(l => l.CreatedOnUtc).ThenByDescending(l => l.Id).FirstOrDefault();
            return Task.FromResult<bool?>(last == null ? null : last.RequestTypeId == 1);
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Promotions
        {
            public const string CAMPAIGNS_CREATE_EDIT = "Promotions.CampaignsCreateEdit";
        }
    }

}

namespace Nop.Services.ScheduleTasks
{
    /// <summary>A job the host runs every ScheduleTask.Seconds, or at once through "Run now".</summary>
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByIdAsync(int taskId);
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _taskRepository;

        public ScheduleTaskService(IRepository<ScheduleTask> taskRepository) => _taskRepository = taskRepository;

        public Task<ScheduleTask> GetTaskByIdAsync(int taskId) => _taskRepository.GetByIdAsync(taskId);

        public Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            Task.FromResult(string.IsNullOrWhiteSpace(type) ? null : _taskRepository.Table.FirstOrDefault(t => t.Type == type.Trim()));

        public Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false) =>
            Task.FromResult<IList<ScheduleTask>>(_taskRepository.Table.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds).ToList());

        public Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);

        public Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task);

        public Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderTotalCalculationService
    {
        Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints);
    }

    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly RewardPointsSettings _rewardPointsSettings;

        public OrderTotalCalculationService(RewardPointsSettings rewardPointsSettings) => _rewardPointsSettings = rewardPointsSettings;

        /// <summary>
        /// Rounds with Math.Round to two places, midpoints to even, where nopCommerce rounds the
        /// amount by the currency rounding of its price calculation service; for example 25 points
        /// at an exchange rate of 0.125 give 3.125, which becomes 3.12 here.
        /// </summary>
        public Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints) =>
            Task.FromResult(rewardPoints <= 0 ? 0 : Math.Round(rewardPoints * _rewardPointsSettings.ExchangeRate, 2));
    }
}

namespace Nop.Services.Attributes
{
    public interface IAttributeService<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        Task<IList<TAttribute>> GetAllAttributesAsync();
        Task<TAttributeValue> GetAttributeValueByIdAsync(int id);
    }

    public class AttributeService<TAttribute, TAttributeValue> : IAttributeService<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        private readonly IRepository<TAttribute> _attributeRepository;
        private readonly IRepository<TAttributeValue> _valueRepository;

        public AttributeService(IRepository<TAttribute> attributeRepository, IRepository<TAttributeValue> valueRepository)
        {
            _attributeRepository = attributeRepository;
            _valueRepository = valueRepository;
        }

        /// <summary>
        /// Ordered by Id alone; nopCommerce orders attributes by display order first, then by Id.
        /// </summary>
        public Task<IList<TAttribute>> GetAllAttributesAsync() => Task.FromResult<IList<TAttribute>>(_attributeRepository.Table.OrderBy(a => a.Id).ToList());

        public Task<TAttributeValue> GetAttributeValueByIdAsync(int id) => _valueRepository.GetByIdAsync(id);
    }

    /// <summary>Reads attribute XML: &lt;Attributes&gt;&lt;Attribute ID="1"&gt;&lt;Value&gt;v&lt;/Value&gt;&lt;/Attribute&gt;&lt;/Attributes&gt;.</summary>
    public interface IAttributeParser<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        Task<IList<TAttribute>> ParseAttributesAsync(string attributesXml);
        IList<string> ParseValues(string attributesXml, int attributeId);
    }

    public class AttributeParser<TAttribute, TAttributeValue> : IAttributeParser<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        private readonly IRepository<TAttribute> _attributeRepository;

        public AttributeParser(IRepository<TAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        /// <summary>
        /// Malformed XML throws from XDocument.Parse here, and an ID that is not a number throws on
        /// the int? cast in the callers, whereas nopCommerce's parser catches such errors and
        /// returns what it could read.
        /// </summary>
        internal static IEnumerable<XElement> Attributes(string attributesXml) =>
            string.IsNullOrWhiteSpace(attributesXml) ? [] : XDocument.Parse(attributesXml).Root?.Elements("Attribute") ?? [];

        public Task<IList<TAttribute>> ParseAttributesAsync(string attributesXml)
        {
            var ids = Attributes(attributesXml).Select(a => (int?)a.Attribute("ID") ?? 0).ToList();
            return Task.FromResult<IList<TAttribute>>(_attributeRepository.Table.Where(a => ids.Contains(a.Id)).ToList());
        }

        public IList<string> ParseValues(string attributesXml, int attributeId) =>
            Attributes(attributesXml).Where(a => (int?)a.Attribute("ID") == attributeId)
                .SelectMany(a => a.Elements("AttributeValue").Select(v => (string)v.Element("Value") ?? "")).ToList();
    }
}
