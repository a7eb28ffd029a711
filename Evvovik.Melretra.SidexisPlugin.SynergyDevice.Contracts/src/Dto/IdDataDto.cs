/*
 * Wraps the aggregate ID_DATA_SYNERGY record and exposes its permanent, variable and configuration
 * parts as separate DTO wrappers. Every constructor chains to the three-part one, which assembles
 * Base and then assigns each wrapper through its property setter, so the cached wrappers and Base
 * start out matching.
 */
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     DTO for the wrapper ID_DATA_SYNERGY class.
    /// </summary>
    public class IdDataDto : DtoBase<ID_DATA_SYNERGY>
    {
        /// <summary>
        /// Cached wrappers behind the three properties; each setter keeps its field and the
        /// matching member of Base in step.
        /// </summary>
        private IdPermanentDto _idPermanent;

        private IdVariableDto _idVariable;

        private IdConfigurationDto _idConfiguration;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public IdDataDto(): this (new ID_DATA_SYNERGY())
        {
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="idData"></param>
        public IdDataDto(ID_DATA_SYNERGY idData) : this(idData.Permanent, idData.Variable, idData.Configuration)
        {
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="idPermanent"></param>
        /// <param name="idVariable"></param>
        /// <param name="idConfiguration"></param>
        public IdDataDto(ID_DATA_SYNERGY_PERMANENT idPermanent, ID_DATA_SYNERGY_VARIABLE idVariable,
            ID_DATA_SYNERGY_CONFIGURATION idConfiguration)
        {
            // Base is assembled first because each property setter below writes its wrapper's Base
            // back into it.
            Base = new ID_DATA_SYNERGY
            {
                Permanent = idPermanent,
                Variable = idVariable,
                Configuration = idConfiguration,
            };

            Permanent = new IdPermanentDto(idPermanent);
            Variable = new IdVariableDto(idVariable);
            Configuration = new IdConfigurationDto(idConfiguration);
        }

        /// <summary>
        ///     Synergy permanent struct DTO.
        /// </summary>
        public IdPermanentDto Permanent
        {
            // Returns the cached wrapper, building one from Base.Permanent only when none is
            // cached yet.
            get { return _idPermanent ?? (_idPermanent = new IdPermanentDto(Base.Permanent)); }

            set
            {
                // The value must not be null, since its Base is read on the next line to update
                // the aggregate.
                _idPermanent = value;
                Base.Permanent = _idPermanent.Base;
            }
        }

        /// <summary>
        ///     Synergy variable  struct DTO.
        /// </summary>
        public IdVariableDto Variable
        {
            // Same caching as Permanent, over Base.Variable.
            get { return _idVariable ?? (_idVariable = new IdVariableDto(Base.Variable)); }

            set
            {
                _idVariable = value;
                Base.Variable = _idVariable.Base;
            }
        }

        /// <summary>
        ///     Synergy configuration struct DTO.
        /// </summary>
        public IdConfigurationDto Configuration
        {
            get { return _idConfiguration ?? (_idConfiguration = new IdConfigurationDto(Base.Configuration)); }

            set
            {
                _idConfiguration = value;
                Base.Configuration = _idConfiguration.Base;
            }
        }
    }
}
