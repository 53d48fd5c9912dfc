/*
 * Reads and writes the host's ACL records through one repository. Each record is keyed by the
 * entity's type name, from typeof(T).Name, and its id. Authorize loads an entity's role ids
 * through GetCustomerRoleIdsWithAccess and GetAclRecords, then compares them with the customer's
 * active roles. When no customer is passed, it uses the current customer from the work context.
 */
using System.Collections.Generic;
using System.Linq;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;

namespace MelveVo.Plugin.Misc.Articles.Core
{
    /// <summary>
    /// The host's ACL records, with the customer given and the entity ids of an entity name
    /// </summary>
    public class AclService2 : IAclService2
    {
        private readonly IRepository<AclRecord> _aclRecordRepository;
        private readonly IWorkContext _workContext;

        public AclService2(IRepository<AclRecord> aclRecordRepository, IWorkContext workContext)
        {
            _aclRecordRepository = aclRecordRepository;
            _workContext = workContext;
        }

        public virtual void DeleteAclRecord(AclRecord aclRecord) => _aclRecordRepository.Delete(aclRecord);

        public virtual AclRecord GetAclRecordById(int aclRecordId) => _aclRecordRepository.GetById(aclRecordId);

        public virtual IList<AclRecord> GetAclRecords<T>(T entity) where T : BaseEntity, IAclSupported
        {
            // The name comes from the generic argument. An entity passed through a base-typed
            // variable is therefore looked up under the base type's name.
            var entityName = typeof(T).Name;
            return _aclRecordRepository.Table.Where(a => a.EntityId == entity.Id && a.EntityName == entityName).ToList();
        }

        public virtual void InsertAclRecord(AclRecord aclRecord) => _aclRecordRepository.Insert(aclRecord);

        /// <summary>
        /// Sets the entity name the same way as GetAclRecords, so records inserted here are found
        /// there.
        /// </summary>
        public virtual void InsertAclRecord<T>(T entity, int customerRoleId) where T : BaseEntity, IAclSupported =>
            InsertAclRecord(new AclRecord { EntityId = entity.Id, EntityName = typeof(T).Name, CustomerRoleId = customerRoleId });

        public virtual void UpdateAclRecord(AclRecord aclRecord) => _aclRecordRepository.Update(aclRecord);

        public virtual int[] GetCustomerRoleIdsWithAccess<T>(T entity) where T : BaseEntity, IAclSupported =>
            GetAclRecords(entity).Select(a => a.CustomerRoleId).ToArray();

        public virtual bool Authorize<T>(T entity) where T : BaseEntity, IAclSupported => Authorize(entity, _workContext.CurrentCustomer);

        /// <summary>
        /// A null entity or customer is denied, and an entity not subject to ACL is allowed for
        /// everyone. Example: records grant roles 3 and 5. The customer holds role 3, which is
        /// inactive, and role 4, so access is denied.
        /// </summary>
        public virtual bool Authorize<T>(T entity, Customer customer) where T : BaseEntity, IAclSupported
        {
            if (entity == null || customer == null)
                return false;
            if (!entity.SubjectToAcl)
                return true;
            var roleIds = GetCustomerRoleIdsWithAccess(entity);
            return customer.CustomerRoles.Any(r => r.Active && roleIds.Contains(r.Id));
        }

        public virtual int[] GetAllAclRecordEntityIds<T>(T entity) where T : BaseEntity, IAclSupported => GetAllAclRecordEntityIds(typeof(T).Name);

        /// <summary>
        /// Distinct gives an entity granted to several roles only once.
        /// </summary>
        public virtual int[] GetAllAclRecordEntityIds(string entityName) =>
            _aclRecordRepository.Table.Where(a => a.EntityName == entityName).Select(a => a.EntityId).Distinct().ToArray();
    }
}
