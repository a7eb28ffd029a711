/*
 * Input for changing a patient named by Id, carrying the editable identity and demographic fields
 * but no entry date or media fields.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.UsersAndRoles;

namespace Evvovik.Api.AppServices.V6.Types.Patient
{
    public class PatientInfoUpdate
    {
        /// <summary>
        /// Identifies the patient; Guid is a value type, so this is never null.
        /// </summary>
        public Guid Id { get; set; }
        public string CardId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public string InsuranceNumber { get; set; }
        /// <summary>
        /// Add this only to the important places communications as "BirthName"
        /// </summary>
        public string Birthplace { get; set; }
        public UserInfo AttendingDoctor { get; set; }
    }
}
