/*
 * Input for creating a patient; unlike PatientInfo, it has no Id, IsReadOnly, LastMediaDate or
 * MediaListUrl.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.UsersAndRoles;

namespace Evvovik.Api.AppServices.V6.Types.Patient
{
    public class PatientInfoCreate
    {
        public string CardId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        /// <summary>
        /// Unlike PatientInfo.EntryDate, this is nullable, so a create request may omit it.
        /// </summary>
        public DateTime? EntryDate { get; set; }
        public string InsuranceNumber { get; set; }
        /// <summary>
        /// Add this only to the important places communications as "BirthName"
        /// </summary>
        public string Birthplace { get; set; }
        public UserInfo AttendingDoctor { get; set; }
    }
}
