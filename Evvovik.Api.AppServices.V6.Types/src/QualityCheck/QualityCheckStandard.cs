/*
 * Names a quality check standard by Guid and name, with a deletion flag; the two constructors
 * allow building it directly or filling it through setters.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class QualityCheckStandard
    {
        public QualityCheckStandard()
        {
        }

        public QualityCheckStandard(
            Guid guid,
            string name,
            bool isDeleted)
        {
            Guid = guid;
            Name = name;
            IsDeleted = isDeleted;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool IsDeleted { get; set; }
    }
}
