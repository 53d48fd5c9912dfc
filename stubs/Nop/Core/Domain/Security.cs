// Host stand-in: access control lists, written from the parts' callers.
namespace Nop.Core.Domain.Security
{
    /// <summary>An entity that may be shown to some customer roles only.</summary>
    public interface IAclSupported
    {
        bool SubjectToAcl { get; set; }
    }

    public class AclRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerRoleId { get; set; }
    }
}
