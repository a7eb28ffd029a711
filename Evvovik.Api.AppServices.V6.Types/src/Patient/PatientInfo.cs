/*
 * Describes a stored patient as returned to callers, with identity, demographics, attending
 * doctor, media list link, the last X-ray question and its answer, and optional height and weight.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.UsersAndRoles;

namespace Evvovik.Api.AppServices.V6.Types.Patient
{
    public class PatientInfo
    {
        public Guid Id { get; set; }
        public string CardId { get; set; }
        public bool IsReadOnly { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public DateTime EntryDate { get; set; }
        public string InsuranceNumber { get; set; }
        public DateTime? LastMediaDate { get; set; }
        /// <summary>
        /// Add this only to the important places communications as "BirthName"
        /// </summary>
        public string Birthplace { get; set; }
        public UserInfo AttendingDoctor { get; set; }
        public string MediaListUrl { get; set; }
        /// <summary>
        /// A nullable bool, so null, true and false are three distinct states.
        /// </summary>
        public bool? AskedForLastXray { get; set; }
        public string LastXrayAnswer { get; set; } = null;
        /// <summary>
        /// A ushort keeps values within 0 to 65535, and null leaves the measurement unset.
        /// </summary>
        public ushort? HeightInCentimeters { get; set; }
        public ushort? WeightInKilograms { get; set; }
    }
}
