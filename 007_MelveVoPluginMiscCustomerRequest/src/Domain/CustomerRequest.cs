using Nop.Core;
using System;

namespace MelveVo.Plugin.Misc.CustomerRequests.Domain
{
    public class CustomerRequest : BaseEntity
    {
        /// <summary>
        /// Gets or sets the store identifier
        /// </summary>
        public int StoreId { get; set; }


        /// <summary>
        /// Gets or sets the customer identifier
        /// </summary>
        public int CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the Product identifier
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the Vendor identifier
        /// </summary>
        public int VendorId { get; set; }

        /// <summary>
        /// Gets or sets the request status identifier
        /// </summary>
        public int RequestStatusId { get; set; }

        /// <summary>
        /// Gets or sets the request type identifier
        /// </summary>
        public int RequestTypeId { get; set; }

        /// <summary>
        /// Gets or sets the customer's IP address
        /// </summary>
        public string CustomerIp { get; set; }

        /// <summary>
        /// Gets or sets the customer language identifier
        /// </summary>
        public int CustomerLanguageId { get; set; }


        /// <summary>
        /// Gets or sets the customer email
        /// </summary>
        public string CustomerEmail { get; set; }

        /// <summary>
        /// Gets or sets the Phone
        /// </summary>
        public string CustomerPhone { get; set; }

        /// <summary>
        /// Gets or sets the user name
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets the customer message
        /// </summary>
        public string CustomerMessage { get; set; }

        /// <summary>
        /// Gets or sets the response text.
        /// </summary>
        public string ResponseMessage { get; set; }

        /// <summary>
        /// Gets or sets the AdminComment
        /// </summary>
        public string AdminComment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether entity has been deleted
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Gets or sets the date and time of instance creation
        /// </summary>
        public DateTime CreatedOnUtc { get; set; }


        /// <summary>
        /// Gets or sets the request status
        /// </summary>
        public CustomerRequestStatus RequestStatus
        {
            get => (CustomerRequestStatus)RequestStatusId;
            set => RequestStatusId = (int)value;
        }
    }
}
