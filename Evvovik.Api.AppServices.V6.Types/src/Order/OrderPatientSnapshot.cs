/*
 * Carries a reduced set of patient fields (identity, name, sex, birth date and pregnancy), the
 * type that OrderUpdateInfo holds as its Patient.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.Patient;

namespace Evvovik.Api.AppServices.V6.Types.Order
{
    public class OrderPatientSnapshot
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public bool IsPatientPregnant { get; set; }
        public int WeekOfPregnancy { get; set; }
    }
}
