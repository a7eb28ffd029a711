/*
 * Plain data about a Sidexis patient: identity, personal details, insurance number and media
 * dates. OrderPatientInfo derives from it to add pregnancy fields.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.Patient;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Patient
{
    /// <summary>
    /// A Sidexis patient, with the attending doctor as the plugin's UserRoles.
    /// </summary>
    public class PatientInfo
    {
        public Guid Id { get; set; }
        public string CardId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        /// <summary>
        /// BirthDate and LastMediaDate are nullable. EntryDate is not, so when unset it holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? BirthDate { get; set; }
        public string Birthplace { get; set; }
        public DateTime EntryDate { get; set; }
        public string InsuranceNumber { get; set; }
        /// <summary>
        /// IsReadOnly is only a flag; nothing in this class enforces it.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public DateTime? LastMediaDate { get; set; }
        public UserRoles.UserRoles AttendingDoctor { get; set; }
        public string MediaListUrl { get; set; }
    }
}
