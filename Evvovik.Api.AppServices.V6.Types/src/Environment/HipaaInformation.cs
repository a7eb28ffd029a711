namespace Evvovik.Api.AppServices.V6.Types.Environment
{
    /// <summary>
    /// HIPAA settings.
    /// </summary>
    public class HipaaInformation
    {
        /// <summary>
        /// Gets or sets a value indicating whether chart id shows.
        /// </summary>
        public bool ShowCardId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether last name shows.
        /// </summary>
        public bool ShowLastName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether first name shows.
        /// </summary>
        public bool ShowFirstName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether birthdate shows.
        /// </summary>
        public bool ShowBirthDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether patient image shows.
        /// </summary>
        public bool ShowPatientImage { get; set; }
    }
}
