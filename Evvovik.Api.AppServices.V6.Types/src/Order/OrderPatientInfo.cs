/*
 * Carries the patient data held inside an order, mirroring the patient fields plus pregnancy
 * status.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.Patient;

namespace Evvovik.Api.AppServices.V6.Types.Order
{
    public class OrderPatientInfo
    {
        public Guid Id { get; set; }
        public string CardId { get; set; }
        public bool IsReadOnly { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        /// <summary>
        /// BirthDate and LastMediaDate are nullable and may be absent, while EntryDate is not
        /// nullable.
        /// </summary>
        public DateTime? BirthDate { get; set; }
        public DateTime EntryDate { get; set; }
        public string InsuranceNumber { get; set; }
        public DateTime? LastMediaDate { get; set; }
        /// <summary>
        /// Add this only to the important places communications as "BirthName"
        /// </summary>
        public string Birthplace { get; set; }
        public UsersAndRoles.UserInfo AttendingDoctor { get; set; }
        public string MediaListUrl { get; set; }
        public bool IsPatientPregnant { get; set; }
        /// <summary>
        /// A plain int, so it reads zero when not set, including when IsPatientPregnant is false.
        /// </summary>
        public int WeekOfPregnancy { get; set; }
    }
}
